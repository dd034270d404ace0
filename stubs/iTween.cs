// Stand-in for the iTween asset: each call adds an iTween component to its target that tweens for
// real, on scaled time or, with "ignoretimescale", on real time, and removes itself when done.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeOutExpo }

    enum Kind { Move, Shake, Scale, Fade, Value }

    static readonly System.Random shakeRandom = new System.Random();

    Kind kind;
    Vector3 from, to;
    float duration = 1f, elapsed;
    EaseType ease = EaseType.easeOutExpo;
    bool ignoreTimeScale;
    GameObject updateTarget;
    string updateMethod;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    static iTween Launch(GameObject target, Kind kind, Vector3 from, Vector3 to, float time)
    {
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = from;
        tween.to = to;
        tween.duration = time;
        tween.Apply(0f);
        return tween;
    }

    /// <summary>
    /// Reads only the time, easetype and ignoretimescale keys and drops any other, such as delay or
    /// oncomplete, which the real iTween honours.
    /// </summary>
    static iTween Launch(GameObject target, Kind kind, Vector3 from, Vector3 to, Hashtable args)
    {
        var tween = Launch(target, kind, from, to, args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f);
        if (args.ContainsKey("easetype")) tween.ease = (EaseType)args["easetype"];
        if (args.ContainsKey("ignoretimescale")) tween.ignoreTimeScale = (bool)args["ignoretimescale"];
        return tween;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        Launch(target, Kind.Move, target.transform.position, position, time);
    }

    public static void MoveFrom(GameObject target, Vector3 position, float time)
    {
        Launch(target, Kind.Move, position, target.transform.position, time);
    }

    public static void MoveAdd(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Kind.Move, target.transform.position, target.transform.position + amount, time);
    }

    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Kind.Shake, target.transform.position, amount, time).ease = EaseType.linear;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, target.transform.localScale, (Vector3)args["scale"], args);
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        Launch(target, Kind.Fade, new Vector3(Alpha(target), 0, 0), new Vector3(alpha, 0, 0), time);
    }

    public static void FadeFrom(GameObject target, float alpha, float time)
    {
        Launch(target, Kind.Fade, new Vector3(alpha, 0, 0), new Vector3(Alpha(target), 0, 0), time);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween.kind = Kind.Value;
        tween.from = new Vector3(Convert.ToSingle(args["from"]), 0, 0);
        tween.to = new Vector3(Convert.ToSingle(args["to"]), 0, 0);
        tween.updateTarget = args.ContainsKey("onupdatetarget") ? (GameObject)args["onupdatetarget"] : target;
        tween.updateMethod = (string)args["onupdate"];
        if (args.ContainsKey("time")) tween.duration = Convert.ToSingle(args["time"]);
        if (args.ContainsKey("easetype")) tween.ease = (EaseType)args["easetype"];
        if (args.ContainsKey("ignoretimescale")) tween.ignoreTimeScale = (bool)args["ignoretimescale"];
    }

    static float Alpha(GameObject target)
    {
        var sprite = target.GetComponent<SpriteRenderer>();
        if (sprite) return sprite.color.a;
        var graphic = target.GetComponent<Graphic>();
        return graphic ? graphic.color.a : 1f;
    }

    static void SetAlpha(GameObject target, float alpha)
    {
        var sprite = target.GetComponent<SpriteRenderer>();
        if (sprite) sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
        var graphic = target.GetComponent<Graphic>();
        if (graphic) graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, alpha);
    }

    float Ease(float t)
    {
        switch (ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            default: return t;
        }
    }

    void Apply(float t)
    {
        float e = Ease(t);
        Vector3 v = from + (to - from) * e;
        switch (kind)
        {
            case Kind.Move: transform.position = v; break;
            case Kind.Scale: transform.localScale = v; break;
            case Kind.Fade: SetAlpha(gameObject, v.x); break;
            case Kind.Value: updateTarget.SendMessage(updateMethod, v.x); break;
            case Kind.Shake:
                float left = t >= 1f ? 0f : 1f - t;
                transform.position = from + new Vector3(to.x * Shake(), to.y * Shake(), to.z * Shake()) * left;
                break;
        }
    }

    static float Shake() { return (float)(shakeRandom.NextDouble() * 2 - 1); }

    void Update()
    {
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float t = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
        Apply(t);
        if (t >= 1f) Destroy(this);
    }
}
