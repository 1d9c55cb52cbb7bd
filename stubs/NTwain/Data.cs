// Stand-in for NTwain's data types that TwainControl uses (see TwainSession.cs).
namespace NTwain.Data
{
    public enum DataGroups { Image }

    public enum ReturnCode { Success, Failure }

    public enum BoolType { False, True }

    public enum OrientationType { Rotate0, Rotate90, Rotate180, Rotate270 }

    public enum OrientationType_Cannon { Auto, Landscape80, Rotated180, RotatedLeft90 }

    public enum FilterType { None }

    public enum AutoSize { None, Auto }

    public enum PixelType { BlackWhite, Gray, RGB }

    public enum SourceEnableMode { NoUI, ShowUI }

    /// <summary>
    /// A fixed-point number, as TWAIN sends resolutions, brightness and angles.
    /// </summary>
    public struct TWFix32
    {
        private readonly float value;

        private TWFix32(float value)
        {
            this.value = value;
        }

        public static implicit operator TWFix32(float value)
        {
            return new TWFix32(value);
        }
    }
}
