/// <summary>
/// Maps value linearly from the range fromMin..fromMax onto toMin..toMax.
/// </summary>
public static class MathHelper
{
    public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }
}
