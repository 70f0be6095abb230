// Stand-in for the marketing API and the store API that the library posts to: see StubServer.
using System;
using System.Threading;

namespace JALVINO.Mall.Service.Stubs.ApiStub
{
    public static class Program
    {
        /// <summary>
        /// mono ApiStub.exe PORT DATAFILE
        /// </summary>
        public static void Main(string[] args)
        {
            new StubServer(args[1]).Start(int.Parse(args[0]));
            Console.WriteLine("ApiStub listening on http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
