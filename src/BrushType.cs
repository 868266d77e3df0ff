/// <summary>
/// Eight tool kinds a brush can take, numbered from Pen as 0.
/// </summary>
public enum BrushType
{
    Pen,
    Eraser,
    Fill,
    Box,
    Circle,
    Line,
    Bomb,
    Voiting
}
