/*
 * Drives the plugin against the AfterFx process that TestEnvironment starts, and polls its printed
 * output with WaitFor to see what reached it. The tests cover the language handshake and
 * dictionary reload, and the script text produced for every command and adjustment. They also
 * cover the panel list in its answered, cached and default forms, events coming back through the
 * listener, and reconnection after a restart. Listener and PluginCommunication are also used on
 * their own to pin down message framing. Everything crosses threads and sockets, so each
 * expectation is awaited rather than checked once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Xunit;

using Command = Zalbevan.AfterEffectsPlugin.AfterEffectsConstants.Command;
using Adjustment = Zalbevan.AfterEffectsPlugin.AfterEffectsConstants.Adjustment;

namespace Zalbevan.AfterEffectsPlugin.Tests
{
    public class LinkTests
    {
        /// <summary>
        /// The plugin asks for the language once the link is up. Waiting for that request ensures
        /// the connection exists before a test sends anything.
        /// </summary>
        private static AfterEffectsPlugin LoadConnected(AfterFx afterFx)
        {
            var plugin = TestEnvironment.LoadPlugin();
            TestEnvironment.WaitFor(() => afterFx.Output.Contains("received language"), "the language request");
            return plugin;
        }

        [Fact]
        public void ConnectsAsksTheLanguageAndReloadsTheDictionaryOfAnotherLanguage()
        {
            using (var environment = new TestEnvironment())
            {
                var directory = Path.Combine(environment.Version, "Assets", "de_DE");
                Directory.CreateDirectory(directory);
                // After COMMAND come 27 tabs, so Bearbeiten lands in field 27 and Undo in field
                // 30. This is the same 31-column shape the dictionary test builds.
                File.WriteAllText(Path.Combine(directory, "help_de_DE.txt"), "Rückgängig\tCOMMAND" + new String('\t', 26) + "\tBearbeiten\t\t\tUndo\n");
                // AfterFx reports de_DE as its language, which should make the plugin reload its
                // dictionary from the file written above.
                var plugin = LoadConnected(environment.StartAfterFx("--language de_DE"));

                // The reload follows the language answer on another thread, so the menu-command
                // list is polled until the German name appears.
                TestEnvironment.WaitFor(() => plugin.GetActionParameterValues(Adjustment.EffectMenuCommand).Any(command => command.DisplayName == "Rückgängig"), "the German dictionary");
                plugin.Unload();
            }
        }

        [Fact]
        public void CommandsAndAdjustmentsReachAfterEffectsWithEveryPlaceholderFilled()
        {
            using (var environment = new TestEnvironment())
            {
                var afterFx = environment.StartAfterFx();
                var plugin = LoadConnected(afterFx);

                // Each of these commands takes the single parameter "p1"; together with the calls
                // below they produce the messages counted later.
                foreach (var command in new[] { Command.EffectParameter, Command.PanelParameter, Command.KnobParameter, Command.Perspective, Command.NextFrame, Command.PreviousFrame, Command.MenuCommand, Command.Default, Command.WorkArea, Command.TimeCode, Command.ViewFit, Command.ViewFitUpTo100Legacy, Command.ViewActualSize, Command.ViewReset, Command.ViewCenterLegacy })
                {
                    plugin.RunCommand(command, "p1");
                }

                plugin.RunCommand(Command.PerspectiveNavigate, "2:back");
                // The "#EOM#" inside the workspace name would end the frame early; the expected
                // output shows it sent as "# EOM #".
                plugin.RunCommand(Command.Workspace, "Work#EOM#space");
                plugin.RunCommand(Command.Script, "app.beep()");
                // Every adjustment gets parameter "p2" and a diff of 2.
                foreach (var adjustment in new[] { Adjustment.EffectParameter, Adjustment.PanelParameter, Adjustment.KnobParameter, Adjustment.Frame, Adjustment.WorkArea, Adjustment.TimeCode, Adjustment.ShiftCueMarker, Adjustment.Keyframe, Adjustment.Zoom })
                {
                    plugin.ApplyAdjustment(adjustment, "p2", 2);
                }

                plugin.ApplyAdjustment(Adjustment.PerspectiveNavigate, "2:" + Command.PerspectiveNavigateForward, 1);

                // Splitting on the marker yields one more piece than there are messages, so 31
                // pieces means 30 received messages.
                TestEnvironment.WaitFor(() => afterFx.Output.Split("AfterFX: received").Length == 31, "every message");
                var output = afterFx.Output;
                // No '%' anywhere in the output shows that every placeholder in the generated
                // scripts was filled.
                Assert.DoesNotContain("%", output);
                Assert.Contains("received script|#|app.beep()", output);
                // These lines pin the exact script text, including how each diff of 2 or 1 is
                // turned into the numbers sent.
                Assert.Contains("zalbevan.adjustEffectParameter(\"p2\", 6);", output);
                Assert.Contains("comp.time += -6 * comp.frameDuration;", output);
                Assert.Contains("zalbevan.setView(\"fitUpTo100\", 0, true);", output);
                Assert.Contains("zalbevan.setView(\"forward\", -2, false);", output);
                Assert.Contains("zalbevan.setWorkspace(\"Work# EOM #space\");", output);
                Assert.Contains("zalbevan.goToKeyframe(1);", output);
                Assert.Contains("received zoom|#|in", output);
                plugin.Unload();
            }
        }

        [Fact]
        public void PanelCommandsComeFromAfterEffectsThenFromItsCachedAnswerElseFromTheDefaultList()
        {
            using (var environment = new TestEnvironment())
            {
                var plugin = TestEnvironment.LoadPlugin();
                // With no AfterFx running, the panel list is the built-in default of six entries,
                // without timeRemap and with groups in the "Panel###Not Set" form.
                var defaults = plugin.GetActionParameterValues(Adjustment.Panel);
                Assert.Equal(6, defaults.Length);
                Assert.DoesNotContain(defaults, command => command.Name == "timeRemap");
                Assert.Equal("Panel###Not Set", defaults.Single(command => command.Name == "audioLevels").GroupName);

                var panels = Path.Combine(environment.Root, "panels.txt");
                // Each answer row is comma-separated with a quoted group. The four-field row and
                // the row with no group are expected to be dropped, leaving two panels.
                File.WriteAllText(panels, "opacity,Opacity,\"Transform\"\nmask,Mask Feather,\"Masks\"\nbad,row,with,four\ntimeRemap,Time Remap\n");
                var afterFx = environment.StartAfterFx("--panels " + panels);
                TestEnvironment.WaitFor(() => afterFx.Output.Contains("received panelinfo"), "the panel-list request");
                TestEnvironment.WaitFor(() => plugin.GetActionParameterValues(Adjustment.Panel).Length == 2, "the list from After Effects");
                var answered = plugin.GetActionParameterValues(Adjustment.Panel);
                // The kept rows come back sorted by name, mask before opacity, with "Panel###"
                // prefixed to the unquoted group.
                Assert.Equal(new[] { ("mask", "Panel###Masks"), ("opacity", "Panel###Transform") }, answered.Select(command => (command.Name, command.GroupName)));
                plugin.Unload();
                afterFx.Stop();

                // A new plugin with no AfterFx running still lists the answered panels, so the
                // answer is cached beyond the first plugin instance.
                var restarted = TestEnvironment.LoadPlugin();
                Assert.Equal(answered.Select(command => command.Name), restarted.GetActionParameterValues(Adjustment.Panel).Select(command => command.Name));
                restarted.Unload();
            }
        }

        [Fact]
        public void EventsFromAfterEffectsReachThePluginAndTheListenerMovesToANewPort()
        {
            using (var environment = new TestEnvironment())
            {
                var afterFx = environment.StartAfterFx();
                var plugin = TestEnvironment.LoadPlugin();
                // The current port is read first so that a change can be detected after the event.
                var port = File.ReadAllText(environment.AgentPortFile);

                // Type makes AfterFx send an event. The plugin traces its name, and the listener
                // then reopens on a new port and rewrites the port file.
                afterFx.Type("event panel PanelPrePurge");
                TestEnvironment.WaitFor(() => environment.Output.Contains("[trace] PanelPrePurge"), "the event");
                TestEnvironment.WaitFor(() => File.Exists(environment.AgentPortFile) && File.ReadAllText(environment.AgentPortFile) != port, "a new port");

                plugin.Unload();
                // Unloading must remove the port file.
                Assert.False(File.Exists(environment.AgentPortFile));
            }
        }

        [Fact]
        public void LinkComesBackWhenAfterEffectsStartsAgain()
        {
            using (var environment = new TestEnvironment())
            {
                var first = environment.StartAfterFx();
                var plugin = LoadConnected(first);
                // After the first AfterFx stops, the plugin should reconnect to the next one by
                // itself, which shows as a fresh language request.
                first.Stop();
                var restarted = environment.StartAfterFx();

                TestEnvironment.WaitFor(() => restarted.Output.Contains("received language"), "the link to come back");
                plugin.Unload();
            }
        }

        [Fact]
        public void ListenerHandsOnOnlyMessagesWithALengthHeader()
        {
            using (var environment = new TestEnvironment())
            {
                // The listener is used directly with a configuration rooted in the test directory,
                // where it writes After_Effects_Agent_Port.
                var configuration = new ConfigurationManager();
                configuration.Init(environment.Root);
                var listener = new Listener(configuration);
                var received = new System.Collections.Concurrent.ConcurrentQueue<String>();
                listener.EventReceived += (sender, e) => received.Enqueue(e.Message);
                listener.StartListening();

                // Only "7:payload" has a numeric length before the colon, and 7 matches "payload".
                // The others have no colon, an empty length or a non-numeric one, and must be
                // dropped.
                foreach (var message in new[] { "no header", ":empty length", "abc:not a length", "7:payload" })
                {
                    var portFile = Path.Combine(environment.Root, "After_Effects_Agent_Port");
                    var port = File.ReadAllText(portFile);
                    using (var client = new TcpClient())
                    {
                        // The listener moves to a new port after every connection, so the port is
                        // read again on each round.
                        client.Connect(IPAddress.Loopback, Int32.Parse(port));
                        client.GetStream().Write(Encoding.UTF8.GetBytes(message));
                    }

                    // Waiting for the port to change ensures the previous message was handled
                    // before the next client connects.
                    TestEnvironment.WaitFor(() => File.ReadAllText(portFile) != port, "the listener to restart");
                }

                Assert.Equal(new[] { "payload" }, received);
                listener.StopListening();
            }
        }

        [Fact]
        public void LinkFramesRepliesTimesOutAndReportsOnlyALostLink()
        {
            using (var environment = new TestEnvironment())
            {
                // Port 0 lets the system pick a free port, which is then written to the file
                // PluginCommunication reads.
                var server = new TcpListener(IPAddress.Loopback, 0);
                server.Start();
                var file = Path.Combine(environment.Root, "port");
                var link = new PluginCommunication();
                link.Init(file);
                var connected = 0;
                var disconnected = 0;
                link.Connected += (sender, e) => connected++;
                link.Disconnected += (sender, e) => disconnected++;

                // With no port file yet, Connect fails quietly and raises no Connected event.
                link.Connect();
                Assert.Equal(0, connected);
                File.WriteAllText(file, ((IPEndPoint)server.LocalEndpoint).Port.ToString());
                link.Connect();
                Assert.Equal(1, connected);

                using (var peer = server.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    // The peer does not answer, so after 300 ms SendAndReceive gives up and
                    // returns an empty string.
                    Assert.Equal("", link.SendAndReceive("ask", 300));
                    // The late reply arrives in two writes and is complete only at "#EOM#"; it
                    // belongs to the request that timed out.
                    stream.Write(Encoding.UTF8.GetBytes("late "));
                    stream.Write(Encoding.UTF8.GetBytes("reply#EOM#"));
                    Thread.Sleep(200);
                    // The stale reply already waiting on the socket is never returned: this call
                    // also times out with an empty string, and the third call gets only its own
                    // answer.
                    Assert.Equal("", link.SendAndReceive("again", 300));
                    var seen = "";
                    // The answering thread reads until the third request's terminator, which also
                    // proves that every request was framed with "#EOM#", in order.
                    var answering = new Thread(() =>
                    {
                        var buffer = new Byte[100];
                        while (!seen.EndsWith("third#EOM#"))
                        {
                            seen += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        }

                        stream.Write(Encoding.UTF8.GetBytes("answer#EOM#"));
                    });
                    answering.Start();
                    Assert.Equal("answer", link.SendAndReceive("third", 3000));
                    answering.Join();
                    Assert.Equal("ask#EOM#again#EOM#third#EOM#", seen);
                }

                // Closing the peer's end drops the link, and Disconnected fires once.
                TestEnvironment.WaitFor(() => disconnected == 1, "Disconnected");
                link.Connect();
                using (server.AcceptTcpClient())
                {
                    // A Disconnect made by the plugin itself raises no Disconnected event, so the
                    // counts end at two connections and one loss.
                    link.Disconnect();
                    Thread.Sleep(300);
                }

                Assert.Equal((2, 1), (connected, disconnected));
                server.Stop();
            }
        }
    }
}
