/*
 * Wheel tool that maps device gestures to camera actions: a touch drag orbits horizontally and
 * vertically, and encoder turns zoom. Its icon comes from an embedded PNG, and the tool draws
 * itself when it starts.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using Zalbevan.Devices.Zalbevan2Devices;


    public class WheelToolCamera : WheelTool
    {
        public WheelToolCamera() : base("Camera", "AE_Tool_Camera")
        {
        }


        protected override void OnStart()
        {
            base.Draw();
        }


        protected override BitmapImage CreateImage()
        {
            return EmbeddedResources.ReadImage("Zalbevan.AfterEffectsPlugin.Resources.tool_camera.png");
        }


        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            if (deviceTouchEvent.EventType == DeviceTouchEventType.TouchDrag)
            {
                this.ExecuteAction("WHEEL_CAMERA_ORBIT", null, deviceTouchEvent.DeltaX);
                // The vertical delta is negated, so a DeltaY of 5 sends -5 to the vertical orbit.
                this.ExecuteAction("WHEEL_CAMERA_ORBIT_VERTICAL", null, deviceTouchEvent.DeltaY * -1);
            }
        }

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {
            // Each encoder event passes its click count straight through as the zoom amount.
            this.ExecuteAction("WHEEL_CAMERA_ZOOM", null, deviceEncoderEvent.Clicks);
        }
    }
}
