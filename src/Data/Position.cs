/*
 * Window placement and size data. Each DefaultValue matches its initializer, so XmlSerializer
 * omits unchanged values and a missing element keeps the initial value on load. Top and Left have
 * no attribute and are always written.
 */
using System;
using System.ComponentModel;

namespace wellevia.Data
{
    [Serializable()]
    public class Position
    {
        public double Top { get; set; }

        public double Left { get; set; }

        [DefaultValue(540)]
        public double Width { get; set; } = 540;

        [DefaultValue(440)]
        public double Height { get; set; } = 440;

        [DefaultValue(160)]
        public double TreeLeft { get; set; } = 160;

        [DefaultValue(120)]
        public double TreeRight { get; set; } = 120;

        [DefaultValue(0)]
        public int WindowState { get; set; }
    }
}
