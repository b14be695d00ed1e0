using System;

namespace Infusion.BFClient
{
    /// <summary>The client side of one server contract: its calls go to the server's implementation of T.</summary>
    public abstract class ClientBase<T> where T : class
    {
        protected ClientBase(IServiceProvider server)
        {
            Channel = server.GetService(typeof(T)) as T;
            if (Channel == null)
                throw new InvalidOperationException("The server does not provide " + typeof(T).Name + ".");
        }

        protected T Channel { get; private set; }
    }
}
