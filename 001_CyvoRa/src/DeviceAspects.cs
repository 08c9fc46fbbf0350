/// <summary>
/// Values follow declaration order, and Unity saves enum fields as numbers, so add new entries
/// last.
/// </summary>
public enum DeviceAspects
{
    iPhone_2x3, // 1.5 aspectRatio
    iPhone5_640x1136, // @2X for iPhone5 -- 0.56338028169014084507042253521127 aspectRatio
    iPad_3x4,   // @2X for iPad -- 0.75 aspectRatio
    Device_9x16, // Test for iPad portrait mode on desktop -- 0.5625 aspectRatio
    Device_3x5, // Test for iPhone 5 portrait mode on desktop -- 0.6 aspectRatio
    Device_16x9, // Test entire 1080p monitor/TV -- 1.777778 aspectRatio
    Vita_960x544, // Target device = Sony Playstation Vita  -- 1.765 aspectRatio
    iPad_4x3, // iPad 3 
}
