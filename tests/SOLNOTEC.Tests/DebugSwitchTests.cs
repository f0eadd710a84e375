/*
 * Exercises SOLNOTECDebugSwitch, which turns debug logging on from a start flag, from a flag file
 * named after the driver assembly, or from an alsoOn check. Also checks SOLNOTECHomeVersion with
 * no control system present.
 */
using SOLNOTEC.License;
using System.Reflection;

namespace SOLNOTEC.Tests;

public class DebugSwitchTests
{
    private static readonly Assembly driver = typeof(DebugSwitchTests).Assembly;

    [Fact]
    public void On_at_start_runs_the_logger()
    {
        using SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(driver, "test", true);
        List<string> lines = new List<string>();
        debug.Logger.displayMessage = lines.Add;

        debug.Log("hello");

        Assert.True(debug.isOn);
        Assert.Equal(new[] { "hello" }, lines);
    }

    [Fact]
    public void A_flag_file_turns_debugging_on_and_its_removal_off()
    {
        string folder = SOLNOTECStrings.Get(-1322921757);
        // The flag file carries the assembly's name inside the folder from SOLNOTECStrings. It is
        // deleted first so the switch starts off.
        string flag = Path.Combine(folder, driver.GetName().Name!);
        Directory.CreateDirectory(folder);
        File.Delete(flag);
        List<bool> changes = new List<bool>();
        using SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(driver, "test", false);
        debug.onChanged = on => { lock (changes) changes.Add(on); };
        debug.Start();

        File.WriteAllText(flag, string.Empty);
        Assert.True(Wait.For(() => debug.isOn, 5));
        File.Delete(flag);
        Assert.True(Wait.For(() => !debug.isOn, 5));

        // onChanged fires once per change, so the two file events give exactly true, then false.
        Assert.Equal(new[] { true, false }, changes);
    }

    [Fact]
    public void AlsoOn_turns_it_on_and_a_throwing_one_counts_as_off()
    {
        using SOLNOTECDebugSwitch on = new SOLNOTECDebugSwitch(driver, "test", false) { alsoOn = () => true };
        on.Start();
        Assert.True(on.isOn);

        List<Exception> thrown = new List<Exception>();
        using SOLNOTECDebugSwitch failing = new SOLNOTECDebugSwitch(driver, "test", false) { alsoOn = () => throw new InvalidOperationException() };
        failing.onException = (where, ex) => thrown.Add(ex);
        failing.Start();
        Assert.False(failing.isOn);
        Assert.Single(thrown);
    }

    [Fact]
    public void HomeVersion_without_a_control_system_answers_the_callers_default()
    {
        Assert.Equal(string.Empty, SOLNOTECHomeVersion.version());
        // With no control system the version is empty, and atLeast returns its third argument,
        // which otherwise defaults to false.
        Assert.True(SOLNOTECHomeVersion.atLeast(2, 8, true));
        Assert.False(SOLNOTECHomeVersion.atLeast(2, 8));
    }
}
