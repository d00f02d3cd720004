using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace GarreMex
{
    public static class ZalrorelSocketApi
    {
        /// <summary>
        /// Native function pointer, set through TcpSetSocketResponseCommand, that
        /// GetCurrentTestState turns into a ScriptManagerProcessCommand delegate and calls to get
        /// the test state.
        /// </summary>
        private static IntPtr cmdFromMx;

        /// <summary>
        /// Native function pointer, set through TcpSetSocketRunNoResponseCommand, that GetRunNo
        /// calls the same way to get the run number.
        /// </summary>
        private static IntPtr runCmdFromMx;
        /// <summary>
        /// Signature both native pointers are marshalled to; the callee hands its answer back
        /// through the ref int.
        /// </summary>
        public delegate void ScriptManagerProcessCommand(ref int currentTestState);
        private static TcpListener server;
        /// <summary>
        /// Every raw message received, appended by StartListener and taken oldest first by
        /// GetCommandFromList; each access locks on the list itself.
        /// </summary>
        private static List<string> commandsList;
        /// <summary>
        /// SetTcpPort changes this, and Start reads it when it builds the listener, so a new port
        /// applies from the next Start.
        /// </summary>
        private static int port = 13000;

        public static bool Start()
        {
            // Clearing the field makes GetListener build a new listener bound to the current port
            // value on every Start.
            server = null;

            GetListener();

            try
            {
                server?.Start();
            }
            catch (Exception se)
            {
                Console.WriteLine(se.ToString());
                // On failure the command list is not created and the accept loop is not started.
                return false;
            }

            commandsList = new List<string>();

            // StartListener is async void, so Start returns true once the first await is reached,
            // without waiting for a client.
            StartListener();
            return true;
        }

        private static TcpListener GetListener()
        {
            return server ?? (server = new TcpListener(System.Net.IPAddress.Any, port));
        }

        private static string GetCurrentTestState()
        {
            // The value 5 is what is passed in; whatever the native callback writes to the ref
            // parameter replaces it.
            int currentTestState = 5;
            try
            {
                // DynamicInvoke takes the ref argument boxed in this array and stores the updated
                // value back into args[0], which is why the result is read from there.
                object[] args = new object[] { currentTestState };
                var scriptManagerDelegate = Marshal.GetDelegateForFunctionPointer(cmdFromMx, typeof(ScriptManagerProcessCommand));
                scriptManagerDelegate.DynamicInvoke(args);
                currentTestState = (int)args[0];
            }
            catch (Exception e)
            {
                // Any failure, including a pointer that was never set, is reported to the client
                // as 500.
                currentTestState = 500;
            }
            // The leading space separates the number from the caller's prefix, so "results " plus
            // " 2" gives "results  2".
            return String.Format(" {0}", currentTestState);
        }

        private static string GetRunNo()
        {
            int runNo = 0;
            string result;
            try
            {
                object[] args = new object[] { runNo };
                var scriptManagerDelegate = Marshal.GetDelegateForFunctionPointer(runCmdFromMx, typeof(ScriptManagerProcessCommand));
                scriptManagerDelegate.DynamicInvoke(args);
                runNo = (int)args[0];
                result = String.Format(" {0}", runNo);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // On error the client gets the exception message in place of a number.
                result = String.Format("{0}", e.Message);
            }
            return result;
        }

        private enum TestState
        {
            TEST_NORESULT = 10, 
            TEST_PASS = 2,
            TEST_FAIL = 3,
        }

        private static async void StartListener()
        {
            // Calling Start on a listener that is already started has no effect, so this only
            // reopens the port after the Stop below.
            server.Start();
            try
            {

                TcpClient tcpClient; 
                NetworkStream networkStream;

                // One client is served at a time; others wait in the backlog until this connection
                // ends and the method runs again.
                tcpClient = await server.AcceptTcpClientAsync();//calling stop on Tcplistnere will throw exception and exit
                using (networkStream = tcpClient.GetStream())
                {
                    while (true)
                    {
                        try
                        {
                            var bytes = new byte[4096];
                            // Each read counts as one command, so a message split across reads
                            // becomes several entries, and a 0-byte read adds an empty string and
                            // still gets a reply.
                            var readData = await networkStream.ReadAsync(bytes, 0, bytes.Length);
                            var messageReceived = Encoding.UTF8.GetString(bytes, 0, readData);

                            lock (commandsList)
                            {
                                commandsList.Add(messageReceived);
                            }

                            // Any message containing "runno", in any letter case, gets the run
                            // number; every other message gets the test state.
                            if (messageReceived.ToLower().Contains("runno"))
                            {
                                string runNo = GetRunNo();

                                string responseRunNo = "runno " + runNo;

                                // The byte count equals the string length because ASCII uses one
                                // byte per character.
                                networkStream.Write(Encoding.ASCII.GetBytes(responseRunNo), 0, responseRunNo.Length);
                            }
                            else
                            {
                                string currentTestState = GetCurrentTestState();

                                string response = String.Concat("results ", currentTestState);
                                networkStream.Write(Encoding.ASCII.GetBytes(response), 0, response.Length);
                            }

                            //if connection lost exit while 
                            if (tcpClient.Client.Receive(bytes, SocketFlags.Peek) == 0)
                            {
                                // The peek blocks until more data or a close arrives; 0 bytes
                                // means the peer closed, so the loop ends and the listener is
                                // stopped and restarted below.
                                break;
                            }
                            bytes = null;
                        }
                        catch (Exception e)
                        {
                            // After a read or write error the client is closed and the method runs
                            // again without stopping the listener, then returns so the restart at
                            // the end is skipped.
                            tcpClient.GetStream().Close(100);
                            tcpClient.Close();
                            System.Threading.Thread.Sleep(500);
                            StartListener();
                            return;
                        }
                    }
                }

                networkStream = null;
                tcpClient = null;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
            // Stopping drops queued connections before the restart.
            server.Stop();
            System.Threading.Thread.Sleep(500);
            StartListener();
        }


        public static void TcpSetSocketResponseCommand(IntPtr cmd)
        {
            cmdFromMx = cmd;
        }

        public static void TcpSetSocketRunNoResponseCommand(IntPtr cmd)
        {
            runCmdFromMx = cmd;
        }

        public static string GetCommandFromList()
        {
            lock (commandsList)
            {
                // With an empty list the index access throws, so IsPendingCommand is the check to
                // make first.
                string command = commandsList[0];
                commandsList.RemoveAt(0);
                return command;
            }
        }

        public static bool IsPendingCommand()
        {
            lock (commandsList)
            {
                return commandsList.Count > 0;
            }
        }

        public static void SetTcpPort(int newPort)
        {
            port = newPort;
        }

        private static string ResultToString(int state)
        {
            // A value outside the enum comes back as its number in text, e.g. 5 gives "5".
            return ((TestState)state).ToString();
            
        }
    }

}
