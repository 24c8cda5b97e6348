using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// A component that applies a value to the screen.
    /// </summary>
    public abstract class ValueTarget<T> : MonoBehaviour
    {
        public abstract void SetValue(T value);
    }

    /// <summary>
    /// Shows or hides its target object.
    /// </summary>
    public class BoolTarget : ValueTarget<bool>
    {
        [SerializeField] GameObject _target;

        public override void SetValue(bool value) => _target.SetActive(value);
    }

    /// <summary>
    /// Tints its renderer.
    /// </summary>
    public class ColorTarget : ValueTarget<Color>
    {
        [SerializeField] SpriteRenderer _renderer;

        public override void SetValue(Color value) => _renderer.color = value;
    }

    public static class ValueTargetExtension
    {
        public static void SafeSetValue<T>(this ValueTarget<T> target, T value)
        {
            if (target)
            {
                target.SetValue(value);
            }
        }
    }
}

namespace Rentetor.Tools.Audio
{
    public class AudioPlayer : MonoBehaviour
    {
        [SerializeField] AudioSource _source;

        public void Play(AudioClip audioEvent) => _source.PlayOneShot(audioEvent);
    }
}
