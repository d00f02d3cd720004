/*
 * Tests the socket command server over a loopback TCP connection. The server must fail to start on
 * an occupied port, then start once it is free. Registered callbacks supply the numbers in its
 * replies. Every received command is queued for draining in arrival order. With the response
 * callback cleared, a later client still gets a reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using GarreMex;
using Xunit;

public class SocketTests
{
    /// <summary>
    /// Reads the answer with a single read of up to 100 bytes, so it expects the whole reply to
    /// arrive at once.
    /// </summary>
    static string Exchange(NetworkStream stream, string message)
    {
        var bytes = Encoding.ASCII.GetBytes(message);
        stream.Write(bytes, 0, bytes.Length);
        var answer = new byte[100];
        return Encoding.ASCII.GetString(answer, 0, stream.Read(answer, 0, answer.Length));
    }

    static TcpClient Connect(int port)
    {
        var client = new TcpClient(AddressFamily.InterNetwork);
        client.Connect("localhost", port);
        return client;
    }

    [Fact]
    public void AnswersFromTheCallbacksQueuesCommandsAndServesTheNextClient()
    {
        // Port 0 lets the OS choose a free port, which is held open so the server's first start
        // fails.
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        int port = ((IPEndPoint)taken.LocalEndpoint).Port;
        ZalrorelSocketApi.SetTcpPort(port);
        Assert.False(ZalrorelSocketApi.Start());
        taken.Stop();

        int runNo = 0;
        ZalrorelSocketApi.ScriptManagerProcessCommand state = (ref int value) => value = 2;
        ZalrorelSocketApi.ScriptManagerProcessCommand run = (ref int value) => value = ++runNo;
        ZalrorelSocketApi.TcpSetSocketResponseCommand(Marshal.GetFunctionPointerForDelegate(state));
        ZalrorelSocketApi.TcpSetSocketRunNoResponseCommand(Marshal.GetFunctionPointerForDelegate(run));
        Assert.True(ZalrorelSocketApi.Start());
        using (var client = Connect(port))
        {
            // Split with empty entries removed so the spacing inside the reply does not matter.
            Assert.Equal(new[] { "runno", "1" }, Exchange(client.GetStream(), "RunNo").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(new[] { "results", "2" }, Exchange(client.GetStream(), "state").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
        // Commands come out in the order they were sent, and the queue is then empty.
        Assert.Equal("RunNo", ZalrorelSocketApi.GetCommandFromList());
        Assert.Equal("state", ZalrorelSocketApi.GetCommandFromList());
        Assert.False(ZalrorelSocketApi.IsPendingCommand());

        ZalrorelSocketApi.TcpSetSocketResponseCommand(IntPtr.Zero);
        System.Threading.Thread.Sleep(1000);
        using (var client = Connect(port))
        {
            // With no response callback, the reply keeps its two spaces and carries 500.
            Assert.Equal("results  500", Exchange(client.GetStream(), "state"));
        }
        // Keeps both delegates alive until the end, so the function pointers given to the server
        // stay valid.
        GC.KeepAlive(state);
        GC.KeepAlive(run);
    }
}
