/*
 * General extension helpers for ints, strings, colors, transforms, GameObjects and components,
 * plus a coroutine that animates an Image fill. The parse helpers return 0 for an empty string and
 * throw ArgumentException, including the caller's crashInfo, on bad text. Size uses the bounds of
 * the first renderer or collider it finds and falls back to the transform's scale. The enable and
 * disable helpers switch every component of type T on the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class ExtensionMethods
{
    /// <summary>
    /// Multiplies by input power times; a power of 0 or less gives 1. There is no overflow check,
    /// so 2.ToPowerOf(31) wraps to int.MinValue in the default unchecked context.
    /// </summary>
    public static int ToPowerOf(this int input, int power)
    {
        var result = 1;
        for (var i = 0; i < power; i++)
        {
            result *= input;
        }
        return result;
    }
    /// <summary>
    /// Trims the whole string, then each piece: " a , b " split on ',' gives "a" and "b". Empty
    /// pieces are kept, so "a,,b" yields three entries.
    /// </summary>
    public static string[] TrimSplit(this string s, char separator)
    {
        var splittedStrings = s.Trim().Split(separator);
        for (var i = 0; i < splittedStrings.Length; i++)
        {
            splittedStrings[i] = splittedStrings[i].Trim();
        }
        return splittedStrings;
    }
    /// <summary>
    /// Only the first character changes; an empty string is returned as is.
    /// </summary>
    public static string UppercaseFirstLetter(this string s)
    {
        if (s.Length > 0)
        {
            var chars = s.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            return new string (chars);
        }

        return s;
    }
    /// <summary>
    /// GetNumericValue returns -1 for characters that are not numeric, which triggers the
    /// exception. '7' gives 7, and fractional characters are truncated toward zero.
    /// </summary>
    public static int ToInt(this char c,
        string crashInfo = "no additional info")
    {
        var result = (int) char.GetNumericValue(c);
        if (result == -1)
        {
            throw new ArgumentException("Invalid conversion: char ('" + c +
            "') to int (" + crashInfo + ")");
        }
        return (int) char.GetNumericValue(c);
    }
    /// <summary>
    /// An empty string counts as 0 rather than an error; a null string fails on the Length check
    /// before parsing.
    /// </summary>
    public static int ToInt(this string s,
        string crashInfo = "no additional info")
    {
        if (s.Length < 1)
        {
            return 0;
        }
        if (!int.TryParse(s, out var result))
        {
            throw new ArgumentException("Invalid conversion: string (\"" + s +
            "\") to int (" + crashInfo + ")");
        }
        return result;
    }
    /// <summary>
    /// float.TryParse here uses the current culture, so whether "1.5" or "1,5" parses depends on
    /// the device locale.
    /// </summary>
    public static float ToFloat(this string s,
        string crashInfo = "no additional info")
    {
        if (s.Length < 1)
        {
            return 0;
        }
        if (!float.TryParse(s, out var result))
        {
            throw new ArgumentException("Invalid conversion: string (\"" + s +
            "\") to int (" + crashInfo + ")");
        }
        return result;
    }
    /// <summary>
    /// Tries the text as given, then with '#' in front, so "FF0000" and "#FF0000" both parse; named
    /// colors such as "red" pass the first attempt.
    /// </summary>
    public static Color ToColor(this string s)
    {
        var result = Color.white;
        if (ColorUtility.TryParseHtmlString(s, out result)) return result;
        if (!ColorUtility.TryParseHtmlString("#" + s, out result))
        {
            throw new ArgumentException("Invalid conversion: string (\"" + s +
            "\") to color");
        }
        return result;
    }
    public static Color WithAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }
    /// <summary>
    /// position returns a copy, so the field is changed on the copy and written back; the same
    /// holds for the five helpers below.
    /// </summary>
    public static void SetXPosition(this Transform transform, float x)
    {
        var pos = transform.position;
        pos.x = x;
        transform.position = pos;
    }
    public static void SetYPosition(this Transform transform, float y)
    {
        var pos = transform.position;
        pos.y = y;
        transform.position = pos;
    }
    public static void SetZPosition(this Transform transform, float z)
    {
        var pos = transform.position;
        pos.z = z;
        transform.position = pos;
    }
    public static void AddXPosition(this Transform transform, float x)
    {
        var pos = transform.position;
        pos.x += x;
        transform.position = pos;
    }
    public static void AddYPosition(this Transform transform, float y)
    {
        var pos = transform.position;
        pos.y += y;
        transform.position = pos;
    }
    public static void AddZPosition(this Transform transform, float z)
    {
        var pos = transform.position;
        pos.z += z;
        transform.position = pos;
    }
    /// <summary>
    /// Checks sprite renderer, mesh renderer, 3D collider and 2D collider in that order and uses
    /// the first one's world bounds. Otherwise it measures between the transformed points (0,0,0)
    /// and (1,1,1): an unrotated root object scaled (2, 3, 1) gives (2, 3, 1).
    /// </summary>
    public static Vector3 Size(this GameObject go)
    {
        if (go.HasComponent<SpriteRenderer>())
        {
            return go.GetComponent<SpriteRenderer>().bounds.size;
        }
        if (go.HasComponent<MeshRenderer>())
        {
            return go.GetComponent<MeshRenderer>().bounds.size;
        }
        if (go.HasComponent<Collider>())
        {
            return go.GetComponent<Collider>().bounds.size;
        }
        if (go.HasComponent<Collider2D>())
        {
            return go.GetComponent<Collider2D>().bounds.size;
        }
        var zero = go.transform.TransformPoint(0, 0, 0);
        var one = go.transform.TransformPoint(1f, 1f, 1f);
        return one - zero;
    }
    /// <summary>
    /// Same lookup order and fallback as the GameObject overload, applied to the component's
    /// GameObject.
    /// </summary>
    public static Vector3 Size(this Component component)
    {
        if (component.HasComponent<SpriteRenderer>())
        {
            return component.GetComponent<SpriteRenderer>().bounds.size;
        }
        if (component.HasComponent<MeshRenderer>())
        {
            return component.GetComponent<MeshRenderer>().bounds.size;
        }
        if (component.HasComponent<Collider>())
        {
            return component.GetComponent<Collider>().bounds.size;
        }
        if (component.HasComponent<Collider2D>())
        {
            return component.GetComponent<Collider2D>().bounds.size;
        }
        var zero = component.transform.TransformPoint(0, 0, 0);
        var one = component.transform.TransformPoint(1f, 1f, 1f);
        return one - zero;
    }
    /// <summary>
    /// NameToLayer returns -1 for a name that matches no layer.
    /// </summary>
    public static void SetLayer(this GameObject go, string layer)
    {
        go.layer = LayerMask.NameToLayer(layer);
    }
    /// <summary>
    /// GetComponents by type also returns subclasses of T, so those are enabled too.
    /// </summary>
    public static void EnableComponents<T>(this GameObject go) where T : Behaviour
    {
        var comps = go.GetComponents(typeof(T));
        for (int i = 0; i < comps.Length; i++)
        {
            (comps[i] as Behaviour).enabled = true;
        }
    }
    public static void EnableComponents<T>(this Component comp) where T : Behaviour
    {
        var comps = comp.GetComponents(typeof(T));
        for (int i = 0; i < comps.Length; i++)
        {
            (comps[i] as Behaviour).enabled = true;
        }
    }
    public static void DisableComponents<T>(this GameObject go) where T : Behaviour
    {
        var comps = go.GetComponents(typeof(T));
        for (int i = 0; i < comps.Length; i++)
        {
            (comps[i] as Behaviour).enabled = false;
        }
    }
    public static void DisableComponents<T>(this Component comp) where T : Behaviour
    {
        var comps = comp.GetComponents(typeof(T));
        for (int i = 0; i < comps.Length; i++)
        {
            (comps[i] as Behaviour).enabled = false;
        }
    }
    /// <summary>
    /// Uses Unity's overloaded null comparison, so a destroyed component counts as absent.
    /// </summary>
    public static bool HasComponent<T>(this GameObject gameObject)
        where T : Component
    {
        return gameObject.GetComponent<T>() != null;
    }
    public static bool HasComponent<T>(this Component component)
        where T : Component
    {
        return component.GetComponent<T>() != null;
    }
    
    /// <summary>
    /// Fills linearly from initialFill to finalFill, both clamped to 0 to 1; a time below Epsilon
    /// throws. Because time is multiplied by timeScale and deltaTime is already scaled, the run
    /// lasts about time real seconds: at timeScale 0.5, 1 second becomes 0.5 scaled seconds,
    /// gathered at half speed. At timeScale 0 the loop never runs and the final value is set at
    /// once.
    /// </summary>
    public static System.Collections.IEnumerator fillRateCoroutine(
        this Image image, float initialFill, float finalFill, float time)
    {
        if (time < Mathf.Epsilon)
        {
            throw new ArgumentException("Invalid time value: "+ time);
        }
        initialFill = Mathf.Clamp(initialFill, 0f, 1f);
        finalFill = Mathf.Clamp(finalFill, 0f, 1f);
        float timeDifference = 0f;
        float fillDifference = finalFill - initialFill;

        time *= Time.timeScale;

        while (timeDifference < time)
        {
            timeDifference += Time.deltaTime;

            image.fillAmount = initialFill + fillDifference *
                               timeDifference / time;

            yield return new WaitForEndOfFrame();
        }
        // Set after the loop because the last step can pass the target when deltaTime overshoots.
        image.fillAmount = finalFill;
    }
}
