using System;
using Contract.Client;
using Contract.Client.Faults;

namespace ClientConsoleApplication {
    class Program {
        static void Main(string[] args) {

            //
            // Create the Math Web service and call it synchonously.
            //
            MathService ms = new MathService();

            ms.Url = "http://localhost/CALVOVEX/Framework/Fault handling/Example/ServiceHostedInIIS/Service.asmx";

            Console.WriteLine("1 + 2 is " + ms.Add(1, 2));

            //
            // Note that because the generated proxy code was faulted in WSE 3.0 style then it has
            // been written to throw e.g. the actual shared fault rather than a SoapException.
            //
            try
            {
                // int.MaxValue + 1 exceeds the Int32 range, so the service answers with an
                // overflow fault instead of a sum.
                ms.Add(int.MaxValue, 1);
            }
            catch (ArithmeticOverflowFaultException exc)
            {
                ArithmeticOverflowFault f=  exc.TypedDetail;
                Console.WriteLine(string.Format("Overflow, lower bound {0} upper bound {1}", f.LowerBound, f.UpperBound));
            }

            //
            // Now call a web service asynchonously using "plain" .NET
            //
            try
            {
                // The fault is raised by EndAdd, not BeginAdd, so both must sit inside the try.
                IAsyncResult ar = ms.BeginAdd(int.MaxValue, 1, null, null);
                ms.EndAdd(ar);
            }
            catch (ArithmeticOverflowFaultException exc)
            {
                ArithmeticOverflowFault f = exc.TypedDetail;
                Console.WriteLine(string.Format("Overflow, lower bound {0} upper bound {1}", f.LowerBound, f.UpperBound));
            }

            //
            // And now call it back using the .NET callback style
            //
            try
            {
                // The handler must be attached before AddAsync starts, or the completion is
                // missed. A fault here reaches m_AddCompleted through e.Error rather than this
                // catch block.
                ms.AddCompleted += new AddCompletedEventHandler(m_AddCompleted);
                ms.AddAsync(int.MaxValue, 1);
                
            }
            catch (ArithmeticOverflowFaultException exc)
            {
                ArithmeticOverflowFault f = exc.TypedDetail;
                Console.WriteLine(string.Format("Overflow, lower bound {0} upper bound {1}", f.LowerBound, f.UpperBound));

            }

            //
            // This one we expect to be a DivideByZeroFaultException.
            //
            try
            {
                // A zero divisor makes the service send a divide-by-zero fault; the catch discards
                // its detail.
                ms.Divide(10, 0);
           }
            catch (DivideByZeroFaultException)
            {
                Console.WriteLine("Divide by zero");
            }

            Console.WriteLine("Done, press any key to terminate");

            // Keeps the process alive so the AddAsync callback can still print before exit.
            Console.ReadLine();
        }

        /// <summary>
        /// Runs when the AddAsync call finishes; it reports what that call raised through e.Error
        /// rather than by throwing.
        /// </summary>
        static void m_AddCompleted(object sender, AddCompletedEventArgs e)
        {
            // Checked before the null case; any other error type falls through to the unknown
            // branch.
            if (e.Error is ArithmeticOverflowFaultException)
            {
                ArithmeticOverflowFaultException f = (ArithmeticOverflowFaultException)e.Error;
                Console.WriteLine(string.Format("AddCompleted callback: Overflow exception, lower bound {0} upper bound {1}", f.TypedDetail.LowerBound, f.TypedDetail.UpperBound));
            }
            else if (e.Error == null)
            {
                Console.WriteLine("AddCompleted callback: Add completed successfully");
            }
            else
            {
                Console.WriteLine("AddCompleted callback: Unknown exception");
            }

        }
    }
}
