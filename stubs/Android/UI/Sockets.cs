// Stands in for the socket class the app's internet check uses (System.Net.Sockets.Socket,
// SocketAsyncEventArgs, SocketType, ProtocolType, as UIHelper calls them; SocketException is the
// framework's). Whatever address the app names, the connection goes to this machine: the setting
// TECNICOS_INTERNET_PROBE (an environment variable, "host:port"; the device sets it to a port it
// answers on), by default 127.0.0.1 on the port the app asked for. With the device's Wi-Fi off
// the connection fails. The app project compiles against this stand-in by aliasing the
// framework's System.Net.Sockets reference, in its csproj:
//   <Target Name="SocketsStandIn" AfterTargets="FindReferenceAssembliesForReferences" BeforeTargets="CoreCompile">
//     <ItemGroup><ReferencePathWithRefAssemblies Condition="'%(Filename)' == 'System.Net.Sockets'">
//       <Aliases>framework</Aliases></ReferencePathWithRefAssemblies></ItemGroup></Target>
using System.Net;

namespace System.Net.Sockets
{
    public enum SocketType { Stream = 1 }
    public enum ProtocolType { Tcp = 6 }
    public partial class SocketAsyncEventArgs : EventArgs, IDisposable
    {
        public EndPoint RemoteEndPoint { get; set; }
        public SocketError SocketError { get; set; }
        public event EventHandler<SocketAsyncEventArgs> Completed;
        internal void Completar(Socket socket, SocketError error)
        {
            SocketError = error;
            Completed?.Invoke(socket, this);
        }
        public void Dispose() { }
    }

    public partial class Socket : IDisposable
    {
        readonly TcpClient cliente = new TcpClient();

        public Socket(SocketType socketType, ProtocolType protocolType) { }

        public int SendTimeout { get => cliente.SendTimeout; set => cliente.SendTimeout = value; }
        public int ReceiveTimeout { get => cliente.ReceiveTimeout; set => cliente.ReceiveTimeout = value; }
        public int SendBufferSize { get => cliente.SendBufferSize; set => cliente.SendBufferSize = value; }
        public bool Blocking { get; set; } = true;

        /// <summary>Where a connection to host:port goes on this machine.</summary>
        static (string, int) Destino(int puerto)
        {
            string s = Environment.GetEnvironmentVariable("TECNICOS_INTERNET_PROBE");
            if (string.IsNullOrEmpty(s)) return ("127.0.0.1", puerto);
            int i = s.LastIndexOf(':');
            return i < 0 ? (s, puerto) : (s.Substring(0, i), int.Parse(s.Substring(i + 1)));
        }

        public void Connect(string host, int port)
        {
            if (!Android.StandIn.Phone.WifiConectado) throw new SocketException((int)SocketError.NetworkUnreachable);
            var (h, p) = Destino(port);
            try
            {
                if (!cliente.ConnectAsync(h, p).Wait(Math.Max(SendTimeout, 1500)))
                    throw new SocketException((int)SocketError.TimedOut);
            }
            catch (AggregateException ex) when (ex.InnerException is ComponentModel.Win32Exception)
            {
                throw new SocketException(((ComponentModel.Win32Exception)ex.InnerException).NativeErrorCode);
            }
        }

        public bool ConnectAsync(SocketAsyncEventArgs e)
        {
            if (!Android.StandIn.Phone.WifiConectado) throw new SocketException((int)SocketError.NetworkUnreachable);
            var (h, p) = Destino((e.RemoteEndPoint as IPEndPoint)?.Port ?? 0);
            cliente.ConnectAsync(h, p).ContinueWith(t => e.Completar(this, t.Exception == null ? SocketError.Success : SocketError.ConnectionRefused));
            return true;
        }

        public void Close() => cliente.Close();
        public void Dispose() => cliente.Dispose();
    }
}
