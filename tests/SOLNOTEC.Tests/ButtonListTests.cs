/*
 * Checks that an interlocked mode list starts with no current mode and, after several setMode
 * calls, keeps only the last one as Current.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.Tests;

public class ButtonListTests
{
    private class Driver : ICPLLCOwner { }

    [Fact]
    public void Interlock_keeps_the_last_mode_selected()
    {
        CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(new Driver(), new SOLNOTECListButtonsDevice { Name = "Fan", coverType = "modes" }, "mode", 4);
        Assert.Equal(string.Empty, list.Current);

        list.setMode("Auto");
        list.setMode("Low");

        Assert.Equal("Low", list.Current);
    }
}
