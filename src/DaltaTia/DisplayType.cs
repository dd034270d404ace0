/*
 * Lists the kinds of value a display can take: primitives, colours, Unity objects and components,
 * vectors, arrays, rectangles and a few named settings.
 */
using System;

namespace DaltaTia
{
    public enum DisplayType
    {
        Int,
        Float,
        Double,
        String,
        Bool,
        Color,
        GameObject,
        Object,
        AudioSource,
        AudioClip,
        Vector3,
        Vector3Array,
        Vector2,
        Transform,
        TransformArray,
        Rect,
        EaseType,
        LoopType,
        NameColorValue,
        Space,
    }
}
