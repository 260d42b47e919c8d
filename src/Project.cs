/*
 * Starts the DirectX sample framework window and device, routes its callbacks into the game and
 * keeps the device, window size and input devices in static fields that the rest of the game
 * reads. Main wires the device and key events before the device is created. OnCreateDevice then
 * builds the RENRINEX_Game and subscribes its key handler, and OnResetDevice records the back buffer
 * size and resets the current level. Each frame, OnFrameMove stores the start time and updates the
 * game with a clamped step. OnFrameRender then sets projection and view, draws the game and
 * busy-waits so that a frame lasts at least 1/60 s.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Device = Microsoft.DirectX.Direct3D.Device;
using Microsoft.DirectX.DirectInput;


namespace IxveNix
{
    public class Project : IFrameworkCallback, IDeviceCreation
    {
      
        public static Framework GameFramework = null;
        /// <summary>
        /// Set in OnCreateDevice; every mesh load and draw in the game goes through it.
        /// </summary>
        public static Device MyDevice = null;
        public static int CurrentWindowWidth = 0;
        public static int CurrentWindowHeight = 0;
        /// <summary>
        /// Created when the class is first used and given its data format by the constructor, but
        /// acquired only in OnCreateDevice.
        /// </summary>
        public static Microsoft.DirectX.DirectInput.Device Keyboard = new Microsoft.DirectX.DirectInput.Device(SystemGuid.Keyboard);
        /// <summary>
        /// Stays null when no game controller is attached.
        /// </summary>
        public static Microsoft.DirectX.DirectInput.Device Joystick = null;
        
        Microsoft.DirectX.Direct3D.Font statsFont;
        Microsoft.DirectX.Direct3D.Sprite textSprite;
        /// <summary>
        /// Frame start time taken in OnFrameMove, which OnFrameRender waits against.
        /// </summary>
        double time;
        /// <summary>
        /// Null until OnCreateDevice; OnMsgProc checks it before forwarding anything.
        /// </summary>
        RENRINEX_Game IxveNix = null;

        public Project(Framework f)
        {
            GameFramework = f;
            Keyboard.SetDataFormat(DeviceDataFormat.Keyboard);
            
            // Only the first attached controller is used, since the outer loop breaks after one
            // device; every axis gets a range of -5000 to +5000, which is set before the device is
            // acquired.
            foreach (DeviceInstance dI in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly))
            {
                
                Joystick = new Microsoft.DirectX.DirectInput.Device(dI.InstanceGuid);
                Joystick.SetDataFormat(DeviceDataFormat.Joystick);
                Joystick.Properties.AxisModeAbsolute = true;

                int[] axis = null;
                foreach (DeviceObjectInstance d in Joystick.Objects)
                {
                    if ((d.ObjectId & (int)DeviceObjectTypeFlags.Axis) != 0)
                        Joystick.Properties.SetRange(
                            ParameterHow.ById,
                            d.ObjectId,
                            new InputRange(-5000, +5000));
                    // Offsets of force-feedback actuators are collected, growing the array by one
                    // each time and stopping after two.
                    if ((d.Flags & (int)DeviceObjectInstanceFlags.ForceFeedbackActuator) == 0) continue;
                    if (axis != null)
                    {
                        int[] temp = new int[axis.Length + 1];
                        axis.CopyTo(temp, 0);
                        axis = temp;
                    }
                    else
                    {
                        axis = new int[1];
                    }
                    axis[axis.Length - 1] = d.Offset;
                    if (axis.Length == 2) break;
                }
                Joystick.Acquire();
                break;
            }


        }

        /// <summary>
        /// RENRINEX_Game.keyHandler is added in OnCreateDevice; the flag passed is true on key down and
        /// false on key up.
        /// </summary>
        private event KeyEvent KeyEventCaller;

        // This call back is set to the Framework's MessageProc
        public IntPtr OnMsgProc(
            IntPtr hWnd,
            NativeMethods.WindowMessage msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool noFurtherProcessing)
        {
            if (noFurtherProcessing)
                return IntPtr.Zero;

            // Messages go to the static current level once the game instance exists.
            if (IxveNix != null) RENRINEX_Game.CurrentLevel.handleMessages(hWnd, msg, wParam, lParam);

           

            return IntPtr.Zero;
        }

        // Rejects any devices that aren't acceptable to the app by 
        // returning false
        public bool IsDeviceAcceptable(
            Caps caps,
            Format adapterFormat,
            Format backBufferFormat,
            bool windowed)
        {
            // Accepts only adapters whose textures support post-pixel-shader blending in the back
            // buffer format.
            if (!Manager.CheckDeviceFormat(
                caps.AdapterOrdinal, caps.DeviceType, adapterFormat,
                Usage.QueryPostPixelShaderBlending, ResourceType.Textures,
                backBufferFormat))
            {
                return false;
            }

            return true;
        }

        // This callback function gets called immediately after the Direct3D device has
        // been created, which will happen during application initialization and
        // windowed/full screen toggles.
        private void OnCreateDevice(object sender, DeviceEventArgs e)
        {
            Project.Keyboard.Acquire();

            MyDevice = e.Device;

           

            // A recreated device replaces the game, so the old game's key handler is removed.
            if (IxveNix != null) KeyEventCaller -= new KeyEvent(IxveNix.keyHandler);
            IxveNix = new RENRINEX_Game();
            KeyEventCaller += new KeyEvent(IxveNix.keyHandler);
        }

        private void OnChangeDeviceClicked(object sender, System.EventArgs e)
        {
            GameFramework.ShowSettingsDialog(!(GameFramework.IsD3DSettingsDialogShowing));
        }

        private void OnFullscreenClicked(object sender, System.EventArgs e)
        {
            GameFramework.ToggleFullscreen();
        }

        // This event will be fired immediately after the Direct3D device has been
        // reset, which will happen after a lost device scenario. This is the
        // best location to create D3DPOOL_DEFAULT resources since these resources
        // need to be reloaded whenever the device is lost. Resources created
        // here should be released in the gameFramework.onLostDevice callback.
        private void OnResetDevice(object sender, DeviceEventArgs e)
        {
            SurfaceDescription pBackBufferSurfaceDesc = e.BackBufferDescription;
            // These feed the aspect ratio in OnFrameRender and stay 0 until the first reset.
            CurrentWindowWidth = pBackBufferSurfaceDesc.Width;
            CurrentWindowHeight = pBackBufferSurfaceDesc.Height;
            // Turn on the zbuffer
            e.Device.RenderState.ZBufferEnable = true;
            e.Device.RenderState.CullMode = Cull.CounterClockwise;
            e.Device.RenderState.Clipping = true;
       
            e.Device.RenderState.Lighting = false;
            e.Device.SamplerState[0].MinFilter = TextureFilter.Linear;
            e.Device.SamplerState[0].MagFilter = TextureFilter.Linear;
            e.Device.SamplerState[0].MipFilter = TextureFilter.Linear;
            // Runs after every device reset, so the current level is reset again each time the
            // device is restored.
            RENRINEX_Game.CurrentLevel.reset();
        }


        // This event will be fired when the framework is disposed of.
        private void OnDestroyDevice(object sender, System.EventArgs e)
        {
        }


        // This callback function will be called once every frame to update the game.
        public void OnFrameMove(
            Device device,
            double appTime,
            float elapsedTime
            )
        {
            time = FrameworkTimer.GetTime();
            //Make it fail safe when its past its limit
            if (elapsedTime > .5f)
                elapsedTime = .5f;

            //Update all the Game Coding
            IxveNix.update(elapsedTime);

            
            
        }


        // This callback function will be called at the end of every frame to perform all the
        // rendering calls for the sample.
        public void OnFrameRender(
            Device device,
            double appTime,
            float elapsedTime)
        {
            // Clear the render target and the zbuffer
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, 0, 1.0f, 0);

            // Begin the scene
            device.BeginScene();

            // With the 800×600 back buffer this is 1.333; the 45° vertical field has near plane 1
            // and far plane 30000, so anything farther away is clipped.
            float aspectRatio =
                (float)CurrentWindowWidth / CurrentWindowHeight;

            device.Transform.Projection =
                Matrix.PerspectiveFovLH((float)Math.PI / 4,
                    aspectRatio, 1.0f, 30000.0f);

            device.Transform.View = RENRINEX_Game.ViewMatrix;
            //Render all the Methods!
            IxveNix.render();

            // After EndScene the loop below spins until 1/60 s, about 16.7 ms, has passed since
            // OnFrameMove read the time; this holds the rate near 60 frames per second because
            // presentation does not wait for vsync.
            device.EndScene();

            // Wait until at least 1/60 of a second has passed since the frame started.
            for (double stayTime = time; (stayTime - time) < (1 / 60.0); stayTime = FrameworkTimer.GetTime())
            {
            }

          

        }


        /// <summary>
        /// Draws the framework's frame statistics in orange at 200 pixels from the left and 5 from
        /// the top.
        /// </summary>
        private void RenderText()
        {
            TextHelper txtHelper = new TextHelper(statsFont, textSprite, 15);

            // Output statistics
            txtHelper.Begin();

            // Set the insert location at 200 pixels to the left of the screen, 5 pixels from the top.
            txtHelper.SetInsertionPoint(200, 5);
            
            txtHelper.SetForegroundColor(System.Drawing.Color.Orange);
            //Print some stuff!
            txtHelper.DrawTextLine("RENRINEX The Game : Frame rate=" + GameFramework.FrameStats);

            txtHelper.End();
        }

        private void OnKeyEventDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The null check covers keys pressed before OnCreateDevice has added a handler.
            if (KeyEventCaller != null)
                KeyEventCaller(e, true);
        }

        private void OnKeyEventUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (KeyEventCaller != null)
                KeyEventCaller(e, false);
        }

        // This callback function will be called immediately before a Device.Reset()
        // for you to release D3DPOOL_DEFAULT resources. See the "Lost Devices" section
        // of the documentation for information about lost devices.
        private void OnLostDevice(object sender, System.EventArgs e)
        {
            // Setting the sprite to null after disposing it stops a later lost-device event from
            // disposing it twice.
            if (textSprite != null)
            {
                textSprite.Dispose();
                textSprite = null;
            }
        }

        public void ModifyDeviceSettings(DeviceSettings settings, Caps caps)
        {
            DeviceCaps dc = caps.DeviceCaps;
            // Software vertex processing is chosen when hardware transform and lighting or vertex
            // shader 1.1 is missing; a pure device is requested only on top of hardware
            // processing.
            if ((!(dc.SupportsHardwareTransformAndLight))
                || caps.VertexShaderVersion < new Version(1, 1))
            {
                // request SW vertexprocessing device if the requested device does not
                // even support hardware vertex processing
                settings.BehaviorFlags = CreateFlags.SoftwareVertexProcessing;
            }
            else
            {
                // prefer hw vertex processing if possible (default in SDK)
                settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
            }


            if (caps.DeviceCaps.SupportsPureDevice && ((settings.BehaviorFlags & CreateFlags.HardwareVertexProcessing) != 0))
                settings.BehaviorFlags |= CreateFlags.PureDevice;

            // in case of REF device, warn user that slower device is being used
            if (settings.DeviceType == DeviceType.Reference)
            {
                // Calling DisplaySwitchingToRefWarning can be done when some fallback technique
                // is implimented.  Otherwise calling this function serves to inform the user that
                // the system has failed to create a HAL device
                Utility.DisplaySwitchingToRefWarning(GameFramework, "EmptyProject");
            }

            

            
            // Fixed 800×600 back buffer; Immediate presentation skips vsync, so frame pacing
            // relies on the wait in OnFrameRender.
            settings.presentParams.BackBufferWidth = 800;
            settings.presentParams.BackBufferHeight = 600;
            settings.presentParams.PresentationInterval = PresentInterval.Immediate;
        }

        static int Main()
        {
            Application.EnableVisualStyles();

            // dispose of all application resources when using statement is exited
            using (Framework framework = new Framework())
            {
                // store sample-wide state in singleton
                Project me = new Project(framework);
                // make sure to clean up D3D-related sample resources that are created within callback functions
                // when either the Framework is disposed of at the app's exit or when that particlar resource's
                // callback function needs to be called again e.g. OnLostDevice()
                framework.Disposing += me.OnDestroyDevice;
                framework.DeviceLost += me.OnLostDevice;
                


                // link framework events to the respective methods
                framework.DeviceCreated += me.OnCreateDevice;
                // Attached before CreateDevice, so that creation and the first reset reach these
                // handlers.
                framework.DeviceReset += me.OnResetDevice;

                // callback function for processing of messages beyond the scope of DirectX
                framework.SetWndProcCallback(me.OnMsgProc);

                // interface for callback functions
                framework.SetCallbackInterface(me);

                // Don't force a constant time per frame
                framework.SetConstantFrameTime(false);

                try
                {
                    framework.SetCursorSettings(true, true);

                    framework.Initialize(true, true, true);
                    framework.CreateWindow(
                        "RENRINEX The Game  -  Copyright© 2006 TortaDor 1.1");


                    // Key events can only be attached once a window exists.
                    framework.Window.KeyDown += me.OnKeyEventDown;
                    framework.Window.KeyUp += me.OnKeyEventUp;

                    framework.CreateWindow(
                        "RENRINEX The Game  -  Copyright© 2006 TortaDor 1.1",
                        null, null, 0, 0);

                    framework.CreateDevice(
                        0,    //adapter
                        true, // windowed
                        800,  //width
                        600, //height
                        me    //IDeviceCreation
                    );

                    framework.MainLoop();
                }
                catch
                {
                    // Any exception exits with a nonzero code: the framework's own code when it is
                    // set, otherwise 1.
                    return (framework.ExitCode == 0) ? 1 : framework.ExitCode;
                }

                return framework.ExitCode;
            }
        }
    }
}
