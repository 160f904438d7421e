// Start program standing in for the Zalbevan software: it loads the After Effects plug-in as the host
// does and turns typed lines into the calls the host would make. Not the real Zalbevan software.
//   run <command> [parameter]              RunCommand
//   adjust <adjustment> [parameter] <diff> ApplyAdjustment
//   list <action>                          GetActionParameterValues
//   install | uninstall                    InstallAdmin | UninstallAdmin
//   drag <dx> <dy> | turn <clicks>         events for the camera wheel tool
//   quit                                   Unload, then the program ends
// A parameter holding spaces is given in double quotes.
using System;
using System.Linq;

using Zalbevan;
using Zalbevan.AfterEffectsPlugin;
using Zalbevan.Devices.Zalbevan2Devices;

var plugin = new Zalbevan.AfterEffectsPlugin.AfterEffectsPlugin();
plugin.Load();
WheelToolCamera wheelTool = null;

String line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Trim().SplitCsv(' ').Where(word => word.Length > 0).Select(word => word.Trim('"')).ToArray();
    try
    {
        switch (words.FirstOrDefault())
        {
            case "run":
                plugin.RunCommand(words[1], words.ElementAtOrDefault(2));
                break;
            case "adjust":
                plugin.ApplyAdjustment(words[1], words.Length > 3 ? words[2] : null, Int32.Parse(words[words.Length - 1]));
                break;
            case "list":
                var parameters = plugin.GetActionParameterValues(words[1]);
                foreach (var parameter in parameters)
                {
                    Console.WriteLine($"{parameter.Name} | {parameter.DisplayName} | {parameter.GroupName} | {(parameter.SupportedDevices == DeviceType.None ? "hidden" : "shown")}");
                }
                Console.WriteLine($"{parameters.Length} parameters");
                break;
            case "install":
                Console.WriteLine($"install: {plugin.InstallAdmin()}");
                break;
            case "uninstall":
                Console.WriteLine($"uninstall: {plugin.UninstallAdmin()}");
                break;
            case "drag":
                StartedWheelTool().HandleTouchEvent(new DeviceTouchEvent(DeviceTouchEventType.TouchDrag, Int32.Parse(words[1]), Int32.Parse(words[2])));
                break;
            case "turn":
                StartedWheelTool().HandleEncoderEvent(new DeviceEncoderEvent(Int32.Parse(words[1])));
                break;
            case null:
                break;
            default:
                Console.WriteLine($"unknown action '{words[0]}'");
                break;
        }
    }
    catch (Exception ex)
    {
        // As the host does, a failing call is reported and the plug-in stays loaded.
        Console.WriteLine($"error: {ex.Message}");
    }
}

plugin.Unload();
plugin.ClientApplication.Dispose();

WheelToolCamera StartedWheelTool()
{
    if (wheelTool == null)
    {
        wheelTool = new WheelToolCamera();
        wheelTool.Start();
    }

    return wheelTool;
}
