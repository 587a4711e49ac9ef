/*
 * Holds one diagnostics entry with a name, a status and free-text information, and maps the status
 * to a display brush: Ok gives the green color, Error the red one, and any other status the yellow
 * one.
 */
using Plugin.EvbeNor.App.Enums;
using System.Windows.Media;

namespace Plugin.EvbeNor.App.Models
{
    public class DiagnosticsItem
    {
        public string Name { get; set; }

        public DiagnosticsStatus Status { get; set; }

        public SolidColorBrush StatusColorBrush
        {
            // A new brush is created on every read, so each binding gets its own instance.
            get
            {
                if (Status == DiagnosticsStatus.Ok)
                    return new SolidColorBrush(_green);

                return Status == DiagnosticsStatus.Error
                    ? new SolidColorBrush(_red)
                    : new SolidColorBrush(_yellow);
            }
        }

        public string Information { get; set; }

        private readonly Color _red = Color.FromRgb(0xED, 0x58, 0x01);
        private readonly Color _green = Color.FromRgb(0x70, 0xB9, 0x6C);
        private readonly Color _yellow = Color.FromRgb(0xFF, 0xA8, 0x00);
    }
}
