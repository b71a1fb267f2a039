/*
 * Exercises the generated proxy and the client console program against the running Math service.
 * The console test reads the client's output on its own thread, bounded by a timeout, and nudges
 * the client forward after the asynchronous callback line. The other tests call the proxy
 * directly: one synchronous quotient and one asynchronous overflow.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Contract.Client;
using Contract.Client.Faults;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client and the proxy against the Math service, served by stubs/iis/start.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Shows the bounds that Add puts in its fault, int.MinValue and int.MaxValue, as the
        /// client prints them.
        /// </summary>
        const string Overflow = "Overflow, lower bound -2147483648 upper bound 2147483647";

        [Fact]
        public void ClientPrintsItsFiveResults()
        {
            List<string> lines = new List<string>();
            using (Process client = Programs.Start("ClientConsoleApplication.exe", ""))
            {
                // Reading happens on a separate thread so that Join can cap a blocked ReadLine at
                // 60 seconds. Each AddCompleted line is answered with a newline on the client's
                // input.
                Thread reading = new Thread(() =>
                {
                    string line;
                    while ((line = client.StandardOutput.ReadLine()) != null)
                    {
                        lines.Add(line);
                        if (line.StartsWith("AddCompleted"))
                            client.StandardInput.WriteLine();
                    }
                });
                reading.Start();
                Assert.True(reading.Join(60000));
            }
            // Callback lines are filtered out because their position among the synchronous results
            // can vary. The remaining five lines must appear in exactly this order.
            Assert.Equal(new[] { "1 + 2 is 3", Overflow, Overflow, "Divide by zero", "Done, press any key to terminate" },
                lines.Where(line => !line.StartsWith("AddCompleted")));
            // Skip(1) checks that the callback line is somewhere after the first line, not its
            // exact position.
            Assert.Contains("AddCompleted callback: Overflow exception, lower bound -2147483648 upper bound 2147483647", lines.Skip(1));
        }

        [Fact]
        public void ServiceAnswersAQuotient()
        {
            Assert.Equal(3, new MathService().Divide(9, 3));
        }

        [Fact]
        public void AsyncCallbackGetsTheMappedFaultAndTheCallersState()
        {
            MathService ms = new MathService();
            object state = new object();
            AddCompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ms.AddCompleted += (sender, e) => { completed = e; done.Set(); };
            // int.MaxValue plus 1 overflows the service's checked sum, so the completion must
            // carry the mapped fault and the same state object that was passed in.
            ms.AddAsync(int.MaxValue, 1, state);
            Assert.True(done.WaitOne(30000));
            Assert.IsType<ArithmeticOverflowFaultException>(completed.Error);
            Assert.Same(state, completed.UserState);
        }
    }
}
