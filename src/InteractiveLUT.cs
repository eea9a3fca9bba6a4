/*
 * Holds one InteractiveLUTPoint for each bit level flagged active in the hardware's active
 * grayscale LUT. It rebuilds that set whenever the LUT raises "LUT". The constructor requires
 * hardware, builds the set once and then subscribes. Each rebuild disposes the old points so they
 * drop their own subscriptions, then raises LUT, IsLumaOnly and IsLumaActive. Dispose unhooks the
 * LUT event and disposes the current points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class InteractiveLUT : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Keyed by bit level, which is the index into ActiveLUTPoints.
        /// </summary>
        private Dictionary<int,InteractiveLUTPoint> currentLut = new Dictionary<int, InteractiveLUTPoint>();

        private IHardwareConsumer currenthardware = null;
        public InteractiveLUT(IHardwareConsumer hardware)
        {
            if(hardware == null)
            {
                throw new ArgumentNullException("hardware", "hardware cannot be null");
            }

            currenthardware = hardware;
            // The initial build raises notifications before any listener can exist, so consumers
            // should read LUT after construction.
            UpdateLUT();
            currenthardware.DisplayResponse.ActiveGrayscaleLUT.PropertyChanged += ActiveGrayscaleLUT_PropertyChanged;
        }

        private void ActiveGrayscaleLUT_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "LUT")
            {
                UpdateLUT();
            }
        }

        private void UpdateLUT()
        {
            BitArray activePoints;
            try
            {
                // A NullReferenceException anywhere along this chain aborts the rebuild. The
                // existing points are kept and no notifications are raised.
                activePoints = currenthardware.DisplayResponse.ActiveGrayscaleLUT.ActiveLUTPoints;
            }catch(NullReferenceException)
            {
                return;
            }
            Dictionary<int, InteractiveLUTPoint>  newLut = new Dictionary<int, InteractiveLUTPoint>();
            // For example, with 256 flags where only 0 and 255 are set, the new set holds two
            // points keyed 0 and 255.
            for(int i = 0; i < activePoints.Count; ++i)
            {
                if(activePoints[i])
                {
                    newLut.Add(i, new InteractiveLUTPoint(currenthardware, i));
                }
            }
            // The new set is complete before the old points are disposed and replaced.
            foreach (InteractiveLUTPoint oldPoint in currentLut.Values)
            {
                oldPoint.Dispose();
            }
            currentLut = newLut;
            NotifyPropertyChanged("LUT");
            NotifyPropertyChanged("IsLumaOnly");
            NotifyPropertyChanged("IsLumaActive");
            
        }

        public List<InteractiveLUTPoint> LUT
        {
            // Returns a new list on each read, in the dictionary's enumeration order.
            get { return currentLut.Values.ToList(); }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsLumaOnly { get { return this.currenthardware.DisplayResponse.ActiveGrayscaleLUT.IsLumaOnly; } }
        public bool IsLumaActive { get { return this.currenthardware.DisplayResponse.ActiveGrayscaleLUT.IsLumaActive; } }


        #region IDIsposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // If any part of the chain is null, both unsubscribing and disposing the
                    // points are skipped. The fields are still cleared below.
                    if (currenthardware != null && currenthardware.DisplayResponse != null && currenthardware.DisplayResponse.ActiveGrayscaleLUT != null)
                    {
                        currenthardware.DisplayResponse.ActiveGrayscaleLUT.PropertyChanged -= ActiveGrayscaleLUT_PropertyChanged;
                        foreach(InteractiveLUTPoint currentPoint in currentLut.Values)
                        {
                            currentPoint.Dispose();
                        }
                    }
                }
                currentLut = null;
                currenthardware = null;
            }
            disposedValue = true;
        }


        #region IDisposable Support
        private bool disposedValue = false;
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~InteractiveLUT()
        {
            Dispose(false);
        }
        #endregion
    }
}
