/*
 * Checks the debug logger's defaults when no settings resource exists, and its warning path. Each
 * warning goes to eventWarning handlers first and is written to the console unless a handler sets
 * stop.
 */
using System;
using System.IO;
using DordaZo;
using Xunit;

public class DebugLoggerTests
{
    [Fact]
    public void WithoutASettingsResourceLoggingIsOffOnTheDefaultPort()
    {
        DebugLoggerSettings settings = DebugLoggerSettings.inst;

        Assert.False(settings.enableLogging);
        Assert.Equal(8888, settings.port);
        Assert.Equal("0.0.0.0", settings.editorIpAddress);
        // inst is created once and reused on later accesses.
        Assert.Same(settings, DebugLoggerSettings.inst);
    }

    [Fact]
    public void AWarningIsPrintedWithItsCallerUnlessAHandlerStopsIt()
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        string seen = null;
        bool stop = false;
        // The handler records the message every time but blocks printing only once stop is set.
        DordaZo.EventDelegate handler = e => { seen = (string)((DebugLoggerEvent)e).message; e.stop = stop; };
        DebugLogger.inst.eventWarning += handler;
        Console.SetOut(output);
        try
        {
            DebugLogger.inst.LogWarning("low gold");
            stop = true;
            DebugLogger.inst.LogWarning("silenced");
        }
        finally
        {
            Console.SetOut(console);
            DebugLogger.inst.eventWarning -= handler;
        }

        // The third output line ends with the message, the lines before it carrying the caller;
        // the handler's copy ends with "silenced" although the console never got it.
        Assert.EndsWith("low gold", output.ToString().Split('\n')[2].Trim());
        Assert.DoesNotContain("silenced", output.ToString());
        Assert.EndsWith("silenced", seen);
    }
}
