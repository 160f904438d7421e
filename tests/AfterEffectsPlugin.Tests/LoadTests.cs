/*
 * Checks what a plugin loaded without any AfterFx running reports. It expects a Normal status on
 * load and removal of the agent port file on unload. It also checks the fixed action-parameter
 * lists taken from AfterEffectsConstants, including their sizes, order, groups and the empty
 * result for an unknown action.
 */
using System;
using System.Linq;

using Xunit;

namespace Zalbevan.AfterEffectsPlugin.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadReportsNormalStatusAndUnloadDeletesThePortFile()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                Assert.Contains("status: Normal", environment.Output);

                // The test writes the port file itself, so Unload is shown to delete it regardless
                // of what created it.
                System.IO.File.WriteAllText(environment.AgentPortFile, "1");
                plugin.Unload();
                Assert.False(System.IO.File.Exists(environment.AgentPortFile));
            }
        }

        [Fact]
        public void FixedActionListsComeFromTheConstants()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();

                var views = plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.View);
                // The view list keeps its constant order, so its first entry is front.
                Assert.Equal(10, views.Length);
                Assert.Equal(("front", "Front", "View"), (views[0].Name, views[0].DisplayName, views[0].GroupName));
                Assert.Equal(6, plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.Composition).Length);
                Assert.Equal("Render Queue", plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.RenderQueue)[0].GroupName);
                Assert.Equal("fontSize", plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.Font)[0].Name);
                var general = plugin.GetActionParameterValues(AfterEffectsConstants.Adjustment.GeneralNoCommand);
                Assert.Equal(11, general.Length);
                Assert.All(general, parameter => Assert.Equal("General", parameter.GroupName));
                // An unknown action name yields an empty array, not null or an exception.
                Assert.Empty(plugin.GetActionParameterValues("NoSuchAction"));
                plugin.Unload();
            }
        }
    }
}
