namespace GARTARO.CameraSdk
{
    /// <summary>
    /// A value of a camera property; <see cref="Type"/> tells which of the value members holds it.
    /// </summary>
    public class PropertyValue
    {
        /// <param name="type">Type of the value.</param>
        public PropertyValue(PropertyType type)
        {
            Type = type;
        }

        /// <summary>Type of the value.</summary>
        public PropertyType Type { get; }

        /// <summary>Value of a Bool, Int32, UInt32, Int64, UInt64, Enum or Time property.</summary>
        public long? IntValue { get; set; }

        /// <summary>Value of a Float64 property.</summary>
        public double? FloatValue { get; set; }

        /// <summary>Value of a String property.</summary>
        public string StringValue { get; set; }

        /// <summary>The value as the camera presents it, e.g. "ISO 100".</summary>
        public string PresentationString { get; set; }

        /// <summary>Value of a Point property.</summary>
        public ValuePoint PointValue { get; set; }

        /// <summary>Value of an Area property.</summary>
        public ValueArea AreaValue { get; set; }

        /// <summary>Value of an AreaFloat property.</summary>
        public ValueAreaFloat AreaFloatValue { get; set; }

        /// <summary>Value of a Rect property.</summary>
        public ValueRect RectValue { get; set; }

        /// <summary>Value of a ColorRGBFloat or ColorARGBFloat property.</summary>
        public ValueColorFloat ColorValue { get; set; }

        /// <summary>Value of a Range property.</summary>
        public ValueRange RangeValue { get; set; }

        /// <summary>Value of a RangeFloat property.</summary>
        public ValueRangeFloat RangeFloatValue { get; set; }
    }

    /// <summary>
    /// The range a property value must lie in.
    /// </summary>
    public class PropertyRange
    {
        /// <summary>Whether the property has a range.</summary>
        public bool Has { get; internal set; }

        /// <summary>Smallest allowed value.</summary>
        public PropertyValue Min { get; internal set; }

        /// <summary>Largest allowed value.</summary>
        public PropertyValue Max { get; internal set; }
    }

    /// <summary>
    /// Specification of a camera property: its value, names, flags, default, range and value list.
    /// </summary>
    public class PropertySpec
    {
        /// <summary>Id of the property.</summary>
        public uint Id { get; internal set; }

        /// <summary>Current value.</summary>
        public PropertyValue Value { get; internal set; }

        /// <summary>Name of the property.</summary>
        public string Name { get; internal set; }

        /// <summary>Name of the group the property belongs to.</summary>
        public string GroupName { get; internal set; }

        /// <summary>Whether the property can't be set.</summary>
        public bool ReadOnly { get; internal set; }

        /// <summary>Whether the property can be set in the camera's current state.</summary>
        public bool Enabled { get; internal set; }

        /// <summary>User level the property is meant for.</summary>
        public PropertyUserLevel UserLevel { get; internal set; }

        /// <summary>Whether only the values of <see cref="ValueMapper"/> can be set.</summary>
        public bool SelectOnly { get; internal set; }

        /// <summary>Whether the value is best shown in hexadecimal.</summary>
        public bool DisplayAsHex { get; internal set; }

        /// <summary>Whether a setting of this property requires other properties to be read again.</summary>
        public bool RefreshRequired { get; internal set; }

        /// <summary>Unit of the value.</summary>
        public string UnitString { get; internal set; }

        /// <summary>Description of the property.</summary>
        public string Description { get; internal set; }

        /// <summary>Position of the property when displayed.</summary>
        public int DisplayIndex { get; internal set; }

        /// <summary>Default value.</summary>
        public PropertyValue Default { get; internal set; }

        /// <summary>Range of the value; null when the property has none.</summary>
        public PropertyRange Range { get; internal set; }

        /// <summary>The values the property can take, with their presentation strings; null when it has no value list.</summary>
        public PropertyValue[] ValueMapper { get; internal set; }
    }

    /// <summary>A point.</summary>
    public class ValuePoint
    {
        /// <summary>Horizontal coordinate.</summary>
        public int X { get; set; }
        /// <summary>Vertical coordinate.</summary>
        public int Y { get; set; }
    }

    /// <summary>An area.</summary>
    public class ValueArea
    {
        /// <summary>Width.</summary>
        public uint Width { get; set; }
        /// <summary>Height.</summary>
        public uint Height { get; set; }
    }

    /// <summary>An area of floating point size.</summary>
    public class ValueAreaFloat
    {
        /// <summary>Width.</summary>
        public float Width { get; set; }
        /// <summary>Height.</summary>
        public float Height { get; set; }
    }

    /// <summary>A rectangle.</summary>
    public class ValueRect
    {
        /// <summary>Top left corner.</summary>
        public ValuePoint Pos { get; set; }
        /// <summary>Size.</summary>
        public ValueArea Size { get; set; }
    }

    /// <summary>A color of floating point channels.</summary>
    public class ValueColorFloat
    {
        /// <summary>Alpha channel.</summary>
        public float Alpha { get; set; }
        /// <summary>Red channel.</summary>
        public float Red { get; set; }
        /// <summary>Green channel.</summary>
        public float Green { get; set; }
        /// <summary>Blue channel.</summary>
        public float Blue { get; set; }
    }

    /// <summary>An integer range.</summary>
    public class ValueRange
    {
        /// <summary>Lower end.</summary>
        public int Min { get; set; }
        /// <summary>Upper end.</summary>
        public int Max { get; set; }
    }

    /// <summary>A floating point range.</summary>
    public class ValueRangeFloat
    {
        /// <summary>Lower end.</summary>
        public float Min { get; set; }
        /// <summary>Upper end.</summary>
        public float Max { get; set; }
    }
}
