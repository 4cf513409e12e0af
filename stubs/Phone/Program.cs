// Stands in for the phone itself: starts the platform and the app and keeps the main loop running until killed.
using System.Runtime.InteropServices;
using NorvoTro.Phone;

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });

Handset.Init();
Handset.Start();
stop.Wait();
Handset.Stop(); // the app goes to sleep and saves its properties
