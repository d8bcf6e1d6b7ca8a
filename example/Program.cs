/*
 * Runs a JMotor through each of its commands in turn. It loads the motor first and exits with 1 if
 * Load returns false. Each command then goes through Call, which logs the command's name and
 * pauses 100 ms after it. The run ends with Close and exit code 0.
 */
using System;
using System.Threading;
using JdMotor;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            JMotor motor = new JMotor();
            Console.WriteLine("example: Load()");
            if (!motor.Load())
            {
                Console.WriteLine("example: COM7 could not be opened");
                return 1;
            }
            // Gives the controller time to answer the enable frame that Load writes before Init
            // sends its own frames.
            Thread.Sleep(100);
            // The lambdas discard the int that Init, SevroClamp, SevroUndo and Close return, which
            // lets them pass as an Action.
            Call("Init()", () => motor.Init());
            Call("GoTo90()", motor.GoTo90);
            Call("GoTo210()", motor.GoTo210);
            Call("GoTo330()", motor.GoTo330);
            Call("SevroClamp()", () => motor.SevroClamp());
            Call("SevroUndo()", () => motor.SevroUndo());
            Call("GoHome()", motor.GoHome);
            Call("SetVal()", motor.SetVal);
            Call("Close()", () => motor.Close());
            return 0;
        }

        // Prints the call, makes it, and gives the controller's answer time to arrive.
        private static void Call(string name, Action call)
        {
            Console.WriteLine("example: " + name);
            call();
            Thread.Sleep(100);
        }
    }
}
