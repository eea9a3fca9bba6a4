using System.ComponentModel;

namespace Cal.CalIO
{
    // Computes the target luminance of a grayscale stimulus for one gamma formula.
    public interface IGammaFormula : INotifyPropertyChanged
    {
        GammaFormulas Formula { get; }

        /// <summary>Target luminance of a stimulus (0..1) on a display whose white and black give whiteY and blackY.</summary>
        double GetTargetY(double stimulus, double whiteY, double blackY);

        /// <summary>The stimulus (0..1) whose target luminance is targetY (the inverse of GetTargetY).</summary>
        double GetStimulus(double targetY, double whiteY, double blackY);
    }
}
