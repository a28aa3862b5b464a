using System;
using System.IO;
using Microsoft.PointOfService;
using Xunit;

// The tests share the simulated devices, the serial ports and standard output.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Retail.Device.Tests
{
    internal static class Simulated
    {
        /// <summary>
        /// A new instance of the simulated device behind a logical name, to reach its physical side.
        /// </summary>
        public static PosCommon Device(string type, string logicalName)
        {
            var explorer = new PosExplorer();
            return explorer.CreateInstance(explorer.GetDevice(type, logicalName));
        }

        /// <summary>
        /// What the simulated devices show on standard output while the action runs.
        /// </summary>
        public static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }
    }
}
