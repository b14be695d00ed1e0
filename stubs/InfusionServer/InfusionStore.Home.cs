// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections;
using System.Linq;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class InfusionStore
    {
        /// <summary>The table of the data object named (DOCustomer, or Customer); an unknown name is refused as a database refuses it.</summary>
        public IList Table(string name)
        {
            Type type = typeof(DOBase).Assembly.GetTypes().FirstOrDefault(t =>
                string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(t.Name, "DO" + name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
                throw new ArgumentException(string.Format("Invalid object name '{0}'.", name));
            return (IList)GetType().GetMethod("Table", Type.EmptyTypes).MakeGenericMethod(type).Invoke(this, null);
        }
    }
}
