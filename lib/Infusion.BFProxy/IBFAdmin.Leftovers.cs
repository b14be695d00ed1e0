using System;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>The company's tax rate (a percentage) in force on the day.</summary>
        double GetCurrentTaxRate(DateTime date, DOCountry country);
    }
}
