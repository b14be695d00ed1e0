namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public void CheckSessionValid()
        {
            Channel.CheckSessionValid();
        }
    }
}
