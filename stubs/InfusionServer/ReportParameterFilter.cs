// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    /// <summary>
    /// Whether an entity falls under a label report's parameters. A parameter whose Code names a property of the entity
    /// selects on it: its Value, or its range from and to; the other parameters (quantity, layout...) select nothing.
    /// </summary>
    internal static class ReportParameterFilter
    {
        public static bool Selects(object entity, IEnumerable<DOReportParameter> parameters)
        {
            foreach (DOReportParameter parameter in parameters ?? Enumerable.Empty<DOReportParameter>())
            {
                var property = parameter.Code == null ? null : entity.GetType().GetProperty(parameter.Code);
                if (property == null)
                    continue;
                string value = Convert.ToString(property.GetValue(entity, null), CultureInfo.InvariantCulture) ?? string.Empty;
                string wanted = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(wanted) && value != wanted)
                    return false;
                if (!string.IsNullOrEmpty(parameter.RangeValueFrom) && string.CompareOrdinal(value, parameter.RangeValueFrom) < 0)
                    return false;
                if (!string.IsNullOrEmpty(parameter.RangeValueTo) && string.CompareOrdinal(value, parameter.RangeValueTo) > 0)
                    return false;
            }
            return true;
        }
    }
}
