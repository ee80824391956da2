/*
 * Exercises the Control tab's raw parameter access by ID and instance. It covers a float write and
 * read-back of parameter 2001, a limit query, the TCP Read MeComParameter command, an int32 write
 * to parameter 108 and a read of an unknown ID. Results of the tab's actions are appended to
 * listBox_QueryResult, and only the last item is checked.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    /* Control tab read, write int32/float32, limits, device error code; TCP Read MeComParameter */
    public class ControlTests
    {
        [Fact]
        public void Control_WriteReadLimits_UnknownIdShowsError()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                var results = app.Get<ListBox>("listBox_QueryResult").Items;
                app.Set("textBox_PramID", "2001");
                app.Set("textBox_ParInst", "1");
                app.Set("textBox_ParValue", "1.25");
                app.Click("button_SetAsFloat32Param");
                app.Pass();
                Assert.Equal(1.25f, app.DevFloat(2001));
                app.Set("textBox_ParValue", "");
                app.Click("button_ParRead");
                app.Pass();
                Assert.Equal("1.25", app.Text("textBox_ParValue"));
                app.Click("button_MeParCom_ReadLimit");
                app.Pass();
                // The limit line ends with the type and the range: 2001 is a float from 0 to 10.
                Assert.EndsWith("float, min 0, max 10", results.Cast<string>().Last());
                Assert.Equal("1.25", app.Tcp("Read MeComParameter|2001|1"));
                app.Set("textBox_PramID", "108");
                app.Set("textBox_ParValue", "2");
                app.Click("button_SetAsint32Param");
                app.Pass();
                Assert.Equal(2u, app.Dev.GetValue(108, 1));
                app.Set("textBox_PramID", "999");
                app.Click("button_ParRead");
                app.Pass();
                Assert.Contains("EER_PAR_NOT_AVAILABLE", results.Cast<string>().Last());
                // The extra Pass and connected check show that a device error reply does not drop
                // the link.
                app.Pass();
                Assert.True(Module1.isDeviceConnected);
            }
        }
    }
}
