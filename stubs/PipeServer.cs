// Stand-in for the program that serves the named pipe "MyDataPipezy": waits for one client, reads
// until the client closes the pipe and prints the text.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

class PipeServer
{
    static void Main()
    {
        using (var server = new NamedPipeServerStream("MyDataPipezy", PipeDirection.InOut))
        {
            server.WaitForConnection();
            using (var reader = new StreamReader(server, Encoding.UTF8))
            {
                Console.WriteLine(reader.ReadToEnd());
            }
        }
    }
}
