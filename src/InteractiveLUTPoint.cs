/*
 * Bindable view of one entry in the hardware's active grayscale LUT, chosen by bit level. Every
 * value property indexes LUT[BitLevel] at call time, so it reflects whatever LUT the hardware
 * holds right now. The entry's change events are forwarded under the same names. A subscription to
 * the hardware options re-raises BitLevelString when Is8Bit or IsVideoLevels change. Dispose
 * removes both subscriptions, and InteractiveLUT disposes its points on every rebuild.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class InteractiveLUTPoint : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _BitLevel = 0;
        private IHardwareConsumer currentHardware = null;
        /// <summary>
        /// Requires that hardware.Options implements INotifyPropertyChanged, because the cast
        /// throws otherwise. The active LUT must also have an entry at bitLevel.
        /// </summary>
        public InteractiveLUTPoint(IHardwareConsumer hardware, int bitLevel)
        {
            currentHardware = hardware;
            ((INotifyPropertyChanged)currentHardware.Options).PropertyChanged += OptionsVM_PropertyChanged;

            // Must be set before the line below, because BitLevel reads this field to pick the
            // entry.
            _BitLevel = bitLevel;

            currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].PropertyChanged += InteractiveLUTPoint_PropertyChanged;
            NotifyPropertyChanged("Red");
            NotifyPropertyChanged("Green");
            NotifyPropertyChanged("Blue");
        }

        private void OptionsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two options change the percentage text.
            if(e.PropertyName == "Is8Bit" || e.PropertyName == "IsVideoLevels")
            {
                NotifyPropertyChanged("BitLevelString");
            }
        }

        private void InteractiveLUTPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are forwarded unchanged, so bindings refresh only where the entry's names
            // match this class's property names.
            NotifyPropertyChanged(e.PropertyName);
        }

        public int BitLevel
        {
            get { return _BitLevel; }
        }
        /// <summary>
        /// Converts the bit level to a rounded percentage using the current Is8Bit and
        /// IsVideoLevels options, then formats it with ToString.
        /// </summary>
        public string BitLevelString { get { return Utility.GetPercentRoundedFromBit(BitLevel, currentHardware.Options.Is8Bit, currentHardware.Options.IsVideoLevels).ToString(); } }

		/// <summary>
		/// Like every accessor here, this indexes the LUT on each call rather than caching the
		/// entry.
		/// </summary>
		public CalAppPlatform.ILUT_PointInfo RGB_Info { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].RGB_Info; } }
        public CalAppPlatform.ILUT_PointInfo Luma_Info { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Luma_Info; } }

        public double Red
        {
            get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Red; }
            set
            {
                // Writes straight to the entry. Any change notice reaches bindings through the
                // entry's PropertyChanged event, which is forwarded above.
                currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Red = value;
            }
        }

        public bool IsRedDirty { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].IsRedDirty; } }
        public bool IsRedEnabled { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].RedEnabled; } }

        public double Green
        {
            get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Green; }
            set
            {
                currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Green = value;
            }
        }


        public bool IsGreenDirty { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].IsGreenDirty; } }
        public bool IsGreenEnabled { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].GreenEnabled; } }


        public double Blue
        {
            get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Blue; }
            set
            {
                currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Blue = value;
            }
        }

        public bool IsBlueDirty { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].IsBlueDirty; } }
        public bool IsBlueEnabled { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].BlueEnabled; } }


        public double Luma
        {
            get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Luma; }
            set
            {
                currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].Luma = value;
            }
        }

        public bool IsLumaDirty { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].IsLumaDirty; } }
        public bool IsLumaEnabled { get { return currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].LumaEnabled; } }


        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        #region IDIsposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ((INotifyPropertyChanged)currentHardware.Options).PropertyChanged -= OptionsVM_PropertyChanged;
                    // Unsubscribes only if the current LUT still has a key for this bit level.
                    if(currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT.Keys.Contains(BitLevel))
                    {
                        currentHardware.DisplayResponse.ActiveGrayscaleLUT.LUT[BitLevel].PropertyChanged -= InteractiveLUTPoint_PropertyChanged;
                    }
                }
                // The finalizer path only drops the reference and leaves the event handlers alone.
                currentHardware = null;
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

        ~InteractiveLUTPoint()
        {
            Dispose(false);
        }
        #endregion
    }
}
