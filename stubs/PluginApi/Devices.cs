// Stand-in for the Zalbevan software's device part: a wheel tool the host starts and hands the device's
// touch and encoder events; the actions it executes are printed. No device is driven.
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.IO;
    using System.Linq;

    public enum DeviceTouchEventType
    {
        TouchDrag,
    }

    public class DeviceTouchEvent
    {
        public DeviceTouchEvent(DeviceTouchEventType eventType, Int32 deltaX, Int32 deltaY)
        {
            this.EventType = eventType;
            this.DeltaX = deltaX;
            this.DeltaY = deltaY;
        }

        public DeviceTouchEventType EventType { get; }

        public Int32 DeltaX { get; }

        public Int32 DeltaY { get; }
    }

    public class DeviceEncoderEvent
    {
        public DeviceEncoderEvent(Int32 clicks) => this.Clicks = clicks;

        public Int32 Clicks { get; }
    }

    public class BitmapImage
    {
        public BitmapImage(Byte[] data) => this.Data = data;

        public Byte[] Data { get; }
    }

    public static class EmbeddedResources
    {
        /// <summary>
        /// The image is looked up by its resource name in every loaded assembly.
        /// </summary>
        public static BitmapImage ReadImage(String resourceName)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new BitmapImage(memory.ToArray());
            }
        }
    }

    public abstract class WheelTool
    {
        protected WheelTool(String name, String id)
        {
            this.Name = name;
            this.Id = id;
        }

        public String Name { get; }

        public String Id { get; }

        public void Start() => this.OnStart();

        public void HandleTouchEvent(DeviceTouchEvent deviceTouchEvent) => this.OnTouchEvent(deviceTouchEvent);

        public void HandleEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.OnEncoderEvent(deviceEncoderEvent);

        protected virtual void OnStart()
        {
        }

        protected void Draw() => Console.WriteLine($"{this.Id}: drew the {this.Name} image ({this.CreateImage().Data.Length} bytes)");

        protected abstract BitmapImage CreateImage();

        protected virtual void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
        }

        protected virtual void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
        }

        protected void ExecuteAction(String action, String parameter, Int32 value) => Console.WriteLine($"{this.Id}: {action} {value}");
    }
}
