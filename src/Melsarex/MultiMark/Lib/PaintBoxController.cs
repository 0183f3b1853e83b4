/*
 * Turns input from several pointing devices, reported by the AppKitNet singleton, into per-pen
 * calls on a set of registered drawing controls. Device-added and device-removed events create or
 * drop MultiPen objects. A 5 ms Forms timer then polls every device's position and buttons in
 * UpdateDevices, and dispatches drag, click, double-click, release and button-down calls in
 * GenerateEvents. Start must run first, since it creates the pen list and activates AppKitNet. A
 * static mutex guards the control list.
 */
using Melsarex.MultiMark.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Melsarex.MultiMark.Lib {
    public class MultiPenArgs : EventArgs {
        public MultiPen Pen;

        public MultiPenArgs(MultiPen pen) {
            Pen = pen;
        }
    }

    public delegate void MultiPenEventHandler(object sender, MultiPenArgs e);

    /// <summary>
    /// Values are stored as ints in MultiPen.PenType and used as keys in the cursor icon table.
    /// None marks a master pen with no drawing mode. UpdateDevices treats -1, which is no member,
    /// as a NETWORK pen not yet set up.
    /// </summary>
    public enum MultiDrawMode {
        Brush=0,
        Pencil=1,
        Fill=2,
        FillEllipse=3,
        FillRectangle=4,
        Spraycan=5,       
        Eraser=6,
        Text=7,
        Stamp=8,
        Locator=9,
        None=10
    }

    public class PaintBoxController {        
        /// <summary>
        /// Created by Start, not the constructor, so it is null until Start runs. Calling Start
        /// again replaces it and drops existing pens.
        /// </summary>
        private List<MultiPen> multipenlist;      
        /// <summary>
        /// Guarded by mut in AddMultiControl, Dispose, DoInvalidate and GenerateEvents.
        /// </summary>
        private List<IMultiControl> MultiControls;

        /// <summary>
        /// Maps each MultiDrawMode to the bitmap shown on a pen's cursor. Filled by
        /// AddPenCursorIcon, or lazily by GetPenIcon.
        /// </summary>
        protected Hashtable penCursorIcons;

        public event MultiPenEventHandler OnNewPen;

        /// <summary>
        /// Static, so one lock is shared by every controller instance.
        /// </summary>
        private static Mutex mut = new Mutex();
        public List<MultiPen> MultiPens { get { return multipenlist; } }
        public int Width { get; set; }
        public int Height { get; set; }
        
        /// <summary>
        /// Marks the control active, since GenerateEvents skips inactive controls, and links it
        /// back to this controller.
        /// </summary>
        public void AddMultiControl(IMultiControl imc) {
            mut.WaitOne();
            MultiControls.Add(imc);
            imc.IsActive = true;
            imc.PaintBoxController = this;
            mut.ReleaseMutex();
        }

        public void RemoveMultiControl(IMultiControl imc) {            
            MultiControls.Remove(imc);
            imc.IsActive = false;
        }

        /// <summary>
        /// Disposes controls in list order, removing each one first. Every registered control must
        /// derive from Control for the cast to succeed. Pens and their cursors are not touched
        /// here.
        /// </summary>
        public void Dispose() {                        
            mut.WaitOne();
            while (MultiControls.Count > 0) {
                IMultiControl m = MultiControls[0];
                MultiControls.Remove(m);
                ((Control)m).Dispose();
            }
            mut.ReleaseMutex();
        }

                
        /// <summary>
        /// Hashtable.Add throws if the mode already has an entry, including a placeholder made by
        /// GetPenIcon. Icons must therefore be registered before a mode is first used.
        /// </summary>
        public void AddPenCursorIcon(MultiDrawMode mdm, Bitmap icon) {
            penCursorIcons.Add(mdm, icon);
        }

        /// <summary>
        /// For an unknown mode, a blank 10x10 bitmap is stored and returned, so later calls for
        /// that mode get the same bitmap.
        /// </summary>
        protected Bitmap GetPenIcon(MultiDrawMode mdm) {
            if (penCursorIcons.Contains(mdm)) {
                return penCursorIcons[mdm] as Bitmap;
            } else {
                Bitmap img = new Bitmap(10,10);
                penCursorIcons.Add(mdm, img);
                return penCursorIcons[mdm] as Bitmap;
            }
        }

        public void SetPenType(MultiPen mp, MultiDrawMode mode) {
            if (mp == null) return;
            mp.PenType = (int)mode;
            mp.Cursor.SetBitmap(GetPenIcon(mode));
            mp.SetPosition(mp.X + 1, mp.Y + 2);
        }

        public void CursorsToTop() {
            foreach (MultiPen m in multipenlist) {                
                m.Cursor.TopMost = true;                
            }
        }

        public Control TargetControl {
            get { return targetcontrol; }
            set { targetcontrol = value; }
        }

        /// <summary>
        /// Returns early if the target already has the pen active. Otherwise it clears the pen on
        /// every registered control, then sets it on the target. Afterwards, among registered
        /// controls, only the target holds it.
        /// </summary>
        public void ActivatePen(IMultiControl targetmc, MultiPen mp) {
            if (targetmc.IsActivePen(mp)) return;
            foreach (IMultiControl imc in MultiControls) {
                imc.SetActivePenState(mp, false);
            }
            targetmc.SetActivePenState(mp, true);
        }

        public Point PointToScreen(Point p) {
            return Container.PointToScreen(p);
        }

        public Point PointToClient(Point p) {
            return Container.PointToClient(p);
        }

        public Random Random;
        private Control targetcontrol;
        

        public Control Container;
        

        /// <summary>
        /// Only wires things up: the timer is not started and the pen list is not created until
        /// Start.
        /// </summary>
        public PaintBoxController(Control Container) {
            this.Container = Container;
            this.Width = Container.Width;
            this.Height = Container.Height;
            
            
            // Subscribes to the shared AppKitNet instance, whose events drive pen creation and
            // removal.
            AppKitNet mum = AppKitNet.Instance;
            mum.DeviceAdded += new MultiDeviceHandler(mum_DeviceAdded);
            mum.DeviceRemoved += new MultiDeviceHandler(mum_DeviceRemoved);

            
            // A Forms timer, so each tick runs on the UI thread, the same thread where pens are
            // created.
            myTimer = new System.Windows.Forms.Timer();

            // Tell the timer what to do when it elapses
            myTimer.Interval = 5; // Milliseconds
            myTimer.Tick += new EventHandler(myTimer_Tick);
            this.Random = new Random((int)DateTime.Now.Ticks);
            this.MultiControls = new List<IMultiControl>();
            this.penCursorIcons = new Hashtable(15);                        
        }

        /// <summary>
        /// The first WUNDERDEVICE pen becomes a disabled master with no drawing mode, and later ones get
        /// Pencil. A NETWORK pen is only added, and UpdateDevices sets it up. A mouse pen is always a
        /// master.
        /// </summary>
        private void mum_DeviceAdded(MultiDeviceArgs mdargs) {
            // AppKitNet reports devices on the device layer's thread: pens and their windows are
            // made on the container's UI thread.
            if (Container.InvokeRequired) { Container.Invoke(new MultiDeviceHandler(mum_DeviceAdded), mdargs); return; }
            MultiPen mp = null;
            // Seeds the device position with the current screen cursor position before the pen is
            // built.
            mdargs.InputDevice.X = Cursor.Position.X;
            mdargs.InputDevice.Y = Cursor.Position.Y;
            if (mdargs == null) return;
            if (mdargs.InputDevice == null) return;
            if (mdargs.InputDevice.Type == InputDeviceType.WUNDERDEVICE) {
                mp = new MultiPen(this, mdargs.InputDevice, mdargs.InputDevice.Index, mdargs.InputDevice.ID, "wunderdevice");
                
                // MasterPen is read before the new pen joins the list, so it sees only earlier
                // pens. An existing mouse pen, which is always a master, keeps a WUNDERDEVICE pen
                // from becoming master.
                if (MasterPen == null) {
                    mp.IsMaster = true;                    
                    mp.Enabled = false;
                    mp.PenType = (int)MultiDrawMode.None;
                }
                mp.PenSize = 5;
                mp.SetBrushColor(Color.Black);                
                multipenlist.Add(mp);

                if (mp.IsMaster) {
                    SetPenType(mp,MultiDrawMode.None);
                }
                else
                     SetPenType(mp, MultiDrawMode.Pencil);
                
                Container.Focus();
            }

            if (mdargs.InputDevice.Type == InputDeviceType.NETWORK) {
                mp = new MultiPen(this, mdargs.InputDevice, mdargs.InputDevice.Index, mdargs.InputDevice.ID, "wunderdevice");
                multipenlist.Add(mp);
                Container.Focus();
            }

            if (mdargs.InputDevice.Type == InputDeviceType.MOUSE) {
                mp = new MultiPen(this, mdargs.InputDevice, mdargs.InputDevice.Index, mdargs.InputDevice.ID, "mouse");                                         
                mp.IsMaster = true;
                Container.Focus();
                mp.Cursor.TopMost = true;               
                mp.PenType = (int)MultiDrawMode.Pencil;
                mp.PenSize = 5;
                mp.SetBrushColor(Color.Black);                               
                multipenlist.Add(mp);                                
                Container.Focus();                
            }
            // Raised only when one of the three device types produced a pen and a handler is
            // attached. Other device types add nothing.
            if ((mp != null) && (OnNewPen != null)) OnNewPen(this, new MultiPenArgs(mp));
        }

        /// <summary>
        /// Removes the first pen whose Index matches the device and disposes its cursor. A device
        /// with no matching pen changes nothing.
        /// </summary>
        private void mum_DeviceRemoved(MultiDeviceArgs mdargs) {            
            Console.WriteLine("mum_DeviceRemoved");
            for (int i = 0; i < multipenlist.Count(); i++) {
                if (multipenlist[i].Index == mdargs.InputDevice.Index) {
                    MultiPen m = multipenlist[i];
                    multipenlist.Remove(m);

                    m.Cursor.Dispose();
                    return;
                }
            }                                    
        }

        public bool IsRunning { get; private set; } 

        /// <summary>
        /// The pen list is created before AppKitNet is activated, so device-added events from then
        /// on have a list to join.
        /// </summary>
        public void Start() {            
            multipenlist = new List<MultiPen>();
            AppKitNet.Instance.Activate();
            IsRunning = true;
            myTimer.Start();
            
        }

        public void Pauze() {
            IsRunning = false;
            myTimer.Stop();
        }

        public void ResetMultiPens() {
            foreach (MultiPen mp in multipenlist) {
                mp.Reset();
            }
        }
        public void Resume() {
            ResetMultiPens();
              
            IsRunning = true;
            myTimer.Start();
        }

        private Region region;


        public Control DebugOutputControl;
        private System.Windows.Forms.Timer myTimer;

        /// <summary>
        /// Each tick polls devices first and dispatches second, so controls see this tick's
        /// positions and button states.
        /// </summary>
        private void myTimer_Tick(object sender, EventArgs e) {
            if (!IsRunning) return;
            
            if (region != null) region.Dispose();
            region = new Region(new Rectangle(0, 0, 10, 10));

            UpdateDevices();

            GenerateEvents();
                        
        }

        public void DoInvalidate() {            
            mut.WaitOne();            
            foreach (IMultiControl imc in MultiControls) {
                imc.InvalidateAll();                
            }
            mut.ReleaseMutex();
        }


        /// <summary>
        /// Returns the first pen in list order with IsMaster set, or null when there is none.
        /// </summary>
        public MultiPen MasterPen {
            get {
                var mpens = from mp in multipenlist where mp.IsMaster select mp;
                if (mpens == null) {
                    return null;
                }
                return mpens.FirstOrDefault();
            }
            
        }

        /// <summary>
        /// Walks controls from last added to first. For each active control, it visits every
        /// enabled pen not yet handled this tick. Setting LastHandled on a click hides that pen
        /// from the remaining controls for the rest of the tick, so a click lands on one control
        /// only. Returns true when any drag or button-down call was made.
        /// </summary>
        protected bool GenerateEvents() {
            bool somethingelse = false;
            mut.WaitOne();
            IMultiControl imc;
            MultiPen[] pens = multipenlist.ToArray();


            for (int i = MultiControls.Count - 1; i >= 0; i--) {
                
                imc = MultiControls[i];
                Control c = imc as Control;
                if (imc.IsActive) {
                    foreach (MultiPen mp in pens) {

                        if ((mp.Enabled) && (mp.LastHandled == null)) {

                            // Current and previous positions in the control's coordinates. A drag
                            // is reported only when these differ while button 1 is down.
                            Point pt = imc.RelativePosition(new Point(mp.X, mp.Y));
                            Point pt2 = imc.RelativePosition(new Point(mp.OldX, mp.OldY));

                            if (mp.GetButtonState(1) == MultiPen.BUTTONSTATE_DOWN) {
                                if ((pt.X != pt2.X) || (pt.Y != pt2.Y)) {
                                    imc.OnDragged(1, mp);                                    
                                    somethingelse = true;
                                }
                            }
                            // Clicks count only strictly inside the client area. A point whose x
                            // or y is 0, or equals the width or height, is outside.
                            if (pt.X > 0) {
                                if (pt.X < c.ClientSize.Width) {
                                    if (pt.Y > 0) {
                                        if (pt.Y < c.ClientSize.Height) {

                                            // A double click needs the same control as the last
                                            // recorded click and under 200 ms since it. For
                                            // example, clicks at 0 ms and 150 ms on one control
                                            // fire OnDoubleClicked, while clicks at 0 ms and 250
                                            // ms do not. This method never records a MultiCanvas
                                            // as the last clicked control.
                                            if ((mp.isClicked(1))) {
                                                double tc = (DateTime.Now - mp.LastClickedTime).TotalMilliseconds;
                                                bool doubleclick = ((mp.LastClickedControl == imc) && (tc < 200));

                                                if (!(imc is MultiCanvas)) {
                                                    mp.LastClickedControl = imc;
                                                    mp.LastClickedTime = DateTime.Now;
                                                }
                                                imc.OnReleased(1, mp);
                                                imc.OnClicked(1, mp);
                                                mp.LastHandled = imc;
                                                if (doubleclick) {
                                                    imc.OnDoubleClicked(1, mp);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (mp.isReleased(1)) {
                                imc.OnReleased(1, mp);
                            }

                            // Sent every tick while button 1 is held, in addition to any drag
                            // call.
                            if (mp.GetButtonState(1)) {
                                imc.OnButtonDown(1, mp); 
                                somethingelse = true;
                            }                            
                        }
                    }
                }
            }
            // Per-tick flags are cleared for every pen after all controls are walked. A click or
            // release is therefore seen during one tick only, and LastHandled starts empty on the
            // next tick.
            mut.ReleaseMutex();
            foreach (MultiPen mp in multipenlist) {
                if (mp.isClicked(1)) {                                        
                    mp.SetClicked(1);
                }

                mp.clearClicks();
                mp.clearReleased();
                mp.LastHandled = null;
            }                       
            return somethingelse;                        
        }

        /// <summary>
        /// Width and Height bound which device positions UpdateDevices accepts. AppKitNet is given
        /// the same size.
        /// </summary>
        public void SetSize(int width, int height) {
            Width = width;
            Height = height;
            AppKitNet.Instance.SetScreenSize(width, height);
        }
                     
        /// <summary>
        /// A position outside the bounds is ignored, so the pen keeps its last position. Mouse
        /// coordinates are converted to container client coordinates first. WUNDERDEVICE positions are
        /// checked only against the upper bounds.
        /// </summary>
        protected void UpdateDevices() {            
            // Devices are refreshed once per poll, then each pen reads its device by Index. A pen
            // whose device is not found keeps its position and button state.
            AppKitNet mum = AppKitNet.Instance;                    
            mum.Update();
            for (int i = 0; i < multipenlist.Count; i++) {
                MultiPen mp = multipenlist[i];
                if (mp != null) {
                    InputDevice inpdevice = mum.GetDeviceByIndex(mp.Index);
                    if (inpdevice != null) {
                        
                        if (inpdevice.Type == InputDeviceType.WUNDERDEVICE) {
                            int x = inpdevice.X;
                            int y = inpdevice.Y;
                            if ((x < Width) && (y < Height)) {
                                mp.SetPosition(x, y);                                
                            }                                                                                                
                        }

                        if (inpdevice.Type == InputDeviceType.NETWORK) {
                            // A NETWORK pen is set up on the first poll where its device is found.
                            if (-1 == mp.PenType) {  
                                // Setting PenType to Pencil below keeps this block from running
                                // again on later polls.
                                mp.Cursor.Visible = true;
                                mp.Cursor.TopLevel = true;     
                                mp.PenType = (int)MultiDrawMode.Pencil;
                                mp.PenSize = 5;
                                mp.SetBrushColor(Color.Black);
                                SetPenType(mp,MultiDrawMode.Pencil);
                            }
                                                        
                            int x = inpdevice.X;
                            int y = inpdevice.Y;
                            
                            // The position must lie strictly inside 0..Width and 0..Height. For
                            // example, with Width 800, x 0 or 800 is ignored, while x 1 or 799 is
                            // accepted.
                            if ((x > 0) && (y > 0) && ((x < Width)) && ((y < Height))) {                                                                    

                                mp.SetPosition(x, y);                                                                              
                            }                            
                        }

                        if (inpdevice.Type == InputDeviceType.MOUSE) {                                                        
                            // PointToClient treats the device coordinates as screen coordinates.
                            // For example, with the container's client origin at screen (100, 50),
                            // a mouse at (130, 70) gives (30, 20).
                            Point p = PointToClient(new Point(inpdevice.X, inpdevice.Y));                                                        

                            if (p.X > 0 && p.Y > 0 && (p.X < Width) && (p.Y < Height)) {                                 
                                mp.SetPosition(p.X, p.Y);
                            }
                        }                      
                        // Buttons 1 through 6 are copied on every poll, so each pen's button state
                        // mirrors its device as of this tick.
                        for (int j = 1; j <= 6; j++) {
                            if (inpdevice.IsButtonDown(j)) {
                                mp.SetButtonState(j, MultiPen.BUTTONSTATE_DOWN);
                            }                            
                            else
                                mp.SetButtonState(j, MultiPen.BUTTONSTATE_UP);

                        }
                    }
                }
            }
        }

        public static bool WWIsInitiated = false;
    }
}
