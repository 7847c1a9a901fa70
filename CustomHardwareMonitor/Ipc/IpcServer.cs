/*
 * Shares one IpcRemoteObject between processes over .NET Remoting IPC: the server publishes it
 * under the URI Main on a channel named from a path, and the client gets a proxy to that same URI.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Policy;
using System.Windows;

namespace CustomHardwareMonitor.Ipc
{
  class IpcServer
  {

    public IpcRemoteObject RemoteObject { get; set; }

    public IpcServer(string path)
    {
      // Backslashes and colons are replaced to form the channel name, so C:\App becomes C_____App;
      // IpcClient applies the same rewrite to reach it.
      ChannelServices.RegisterChannel(new IpcServerChannel(path.Replace("\\", "___").Replace(":", "__")), true);

      this.RemoteObject = new IpcRemoteObject();
      RemotingServices.Marshal(RemoteObject, "Main", typeof(IpcRemoteObject));
    }
  }

  class IpcClient
  {
    public IpcRemoteObject RemoteObject { get; set; }

    public IpcClient(string path)
    {
      ChannelServices.RegisterChannel(new IpcClientChannel(), true);

      RemoteObject = Activator.GetObject(typeof(IpcRemoteObject), "ipc://" + path.Replace("\\", "___").Replace(":", "__") 
        + "/Main") as IpcRemoteObject;
    }

  }

  public class IpcRemoteObject : MarshalByRefObject
  {
    public DateTime UpdateTime { get; set; }
    public bool Edit { get; set; }
    public bool Desktop { get; set; }

    public DateTime OpenEdit { get; set; }


    /// <summary>
    /// Returning null gives the object an unlimited lease, so remoting does not disconnect it while
    /// the server runs.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}
