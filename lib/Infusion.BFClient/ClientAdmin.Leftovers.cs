using System;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public double GetCurrentTaxRate(DateTime date, DOCountry country) { return Channel.GetCurrentTaxRate(date, country); }
    }
}
