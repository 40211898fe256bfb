/*
 * Creates the Windows service object through reflection with an empty argument array and runs
 * OnStart. It waits up to 10 s for the service's main thread to end after the licence load fails,
 * then runs OnStop and checks the log lines written along that path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ServiceStartTests
    {
        [Fact]
        public void StartRefusesTheLicenceAndStopsCleanly()
        {
            ServiceSetup.Init();
            Type serviceType = typeof(syleZa.MessageHandler).Assembly.GetType("syleZa.WindowsService");
            var service = Activator.CreateInstance(serviceType, new object[] { new string[0] });
            MethodInfo onStart = serviceType.GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo onStop = serviceType.GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance);

            onStart.Invoke(service, new object[] { new string[0] });
            // The main thread is read from the private _mainThread field, so OnStop runs only
            // after it has finished.
            var thread = (Thread)serviceType.GetField("_mainThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            // Join returns false on timeout, which would mean the thread kept running after the
            // licence failure.
            Assert.True(thread.Join(10000));
            onStop.Invoke(service, null);

            string log = File.ReadAllText(ServiceSetup.LogFile);
            Assert.Contains("Starting the service", log);
            Assert.Contains("License load failed", log);
            // The wake-up licence line must be absent, since start-up goes no further than the
            // failed licence.
            Assert.DoesNotContain("Wake-up calls license load succeeded", log);
            Assert.Contains("Service Closed Successful", log);
        }
    }
}
