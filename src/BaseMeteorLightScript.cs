/*
 * Base component holding one meteor light, its line width and color, with an overridable reuse
 * hook.
 */
using UnityEngine;

using Evrerel.StarWalk;

public abstract class BaseMeteorLightScript : MonoBehaviour
{
    public Meteor.Light Light { get; set; }
    public float LineWidth { get; set; }
    public Color Color { get; set; }

    public virtual void PrepareForReuse()
    {}
}
