// Stand-in for the MonoTorrent library (MonoTorrent.Dht), not the real one: a DHT that joins no
// network. It keeps the saved nodes it starts with and hands them back to be saved again.
using System.Net;
using MonoTorrent.Dht.Listeners;

namespace MonoTorrent.Dht.Listeners
{
    /// <summary>Opens no socket.</summary>
    public sealed class DhtListener
    {
        public DhtListener(IPEndPoint endpoint)
        {
        }

        public void Start()
        {
        }
    }
}

namespace MonoTorrent.Dht
{
    public sealed class DhtEngine
    {
        private byte[] nodes = new byte[0];

        public DhtEngine(DhtListener listener)
        {
        }

        /// <summary>Starts with the nodes saved last time (null: none).</summary>
        public void Start(byte[] initialNodes)
        {
            nodes = initialNodes ?? new byte[0];
        }

        public byte[] SaveNodes()
        {
            return nodes;
        }
    }
}
