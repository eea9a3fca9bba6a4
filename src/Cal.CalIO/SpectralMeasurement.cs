using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // The spectrum of a reading: radiance per wavelength, the points a chart draws (the same radiance: the spectrum window
    // scales its axis on Readings), and the CIE observer.
    public class SpectralMeasurement
    {
        public SpectralMeasurement(IEnumerable<WaveLengthData> readings)
        {
            Readings = readings.ToList();
            ChartingReads = Readings.Select(r => new WaveLengthData(r.NM, r.Intensity)).ToList();
        }

        public List<WaveLengthData> Readings { get; private set; }
        public List<WaveLengthData> ChartingReads { get; private set; }
        public IList<SpectrumXYZ> ObserverCurve { get { return SpectrumXYZ.ObserverCurve; } }

        // The spectrum of a meter reading, null when the meter gave none.
        public static SpectralMeasurement FromReading(MeterReading reading)
        {
            if (reading.Spectrum == null || reading.Spectrum.Length == 0)
            {
                return null;
            }
            return new SpectralMeasurement(reading.Spectrum.Select((value, i) => new WaveLengthData(reading.StartNM + i * reading.StepNM, value)));
        }
    }
}
