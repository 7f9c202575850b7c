/*
 * Passes command-line arguments from one process to another over a .NET Remoting IPC channel named
 * by ApplicationId. CreateServer registers the server channel and publishes a Handler object under
 * HandlerName. Send registers a client channel and calls Handle through a proxy, which raises
 * ArgsReceived in the server process. Exceptions from either side are only logged.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace EPPlus.Util
{
    /// <summary>
    /// プロセス間通信を行うクラス
    /// </summary>
    static class CommandLineArgsNotifier
    {
        // ハンドラ名
        internal static string ApplicationId { get; set; } = "74D7C099-FDD2-4DD9-B5F5-584A6D881C1A";
        private static readonly string HandlerName = "EPPlusHandler";

        public delegate void CommandLineNotificationHandler(object sender, CommandLineEventArgs e);
        public static event CommandLineNotificationHandler ArgsReceived;

        private static LogUtil logUtil = LogUtil.GetInstance();

        public static void CreateServer()
        {
            try
            {
                // 既にチャンネルがあったら何もしない
                if (ChannelServices.RegisteredChannels.Length > 0)
                {
                    return;
                }

                IDictionary props = new Hashtable();
                props["portName"] = ApplicationId;
                // Exclusive use means only one server can hold this port name at a time. Access is
                // limited to the current Windows account's name.
                props["exclusiveAddressUse"] = true;
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    props["authorizedGroup"] = identity.Name;
                }

                var serverProvider = new BinaryServerFormatterSinkProvider
                {
                    TypeFilterLevel = TypeFilterLevel.Low
                };

                var serverChan = new IpcServerChannel(props, serverProvider);
                ChannelServices.RegisterChannel(serverChan, true);
                RemotingServices.Marshal(new Handler(), HandlerName, typeof(Handler));
            }
            catch (Exception e)
            {
                logUtil.I(e.ToString());
            }          
        }

        public static void Send(string[] value)
        {
            try
            {
                var chan = new IpcClientChannel();
                ChannelServices.RegisterChannel(chan, true);

                // Returns a proxy; no connection is attempted until Handle is called, so a missing
                // server surfaces there as an exception.
                var handler = (Handler)Activator.GetObject(typeof(Handler), $"ipc://{ApplicationId}/{HandlerName}");
                handler.Handle(value);
            }
            catch (Exception e)
            {
                logUtil.I(e.ToString());
            }
        }

        private class Handler : MarshalByRefObject
        {
            public void Handle(string[] args)
            {
                ArgsReceived?.Invoke(null, new CommandLineEventArgs(args));
            }

            public override object InitializeLifetimeService()
            {
                // A null lease gives the published object an unlimited lifetime, so remote calls
                // keep reaching it however long the process waits.
                return null;
            }
        }
    }

    public class CommandLineEventArgs : EventArgs
    {
        public CommandLineEventArgs(string[] args)
        {
            Params = args;
        }

        public string[] Params
        {
            get;
            private set;
        }
    }
}
