/*
 * Draws one meteor streak each frame. It places the object at the light's head and records that
 * position in a ring of tailLength slots. The tail mesh is rebuilt while the head is visible and
 * for tailLength frames after it was last visible. Line and point width grow as the head vector
 * gets shorter. The color is the base color scaled by the light's alpha, and it is sent to the
 * tail and point only when it changes. PrepareForReuse clears the tail state so the next light
 * refills the ring.
 */
using System.Collections.Generic;

using UnityEngine;

using Evrerel.Lib;
using Evrerel.StarWalk;

public class BigMeteorLightScript : BaseMeteorLightScript
{
	public PlainLineMesh tail;
	public MeteorLightPointObject point;

	int tailStart = 0;
	int tailLength = 16;
    /// <summary>
    /// Frames left to keep drawing the tail after the head was last seen; every visible frame
    /// resets it to tailLength.
    /// </summary>
    int tailWasVisible = 0;
	SortedDictionary<int, Vector3D> tailPath = new SortedDictionary<int, Vector3D>();
    bool tailInit = false;
	Color lastColor;

    void Start()
    {
        tail.visibleInInfo = true;
    }

	void Update ()
	{
        if (Light == null)
            return;

        Meteor.Light light = Light;

        var lp = light.headPosition;
        float lw = LineWidth * (1 + MeteorsScript.BIG_METEOR_TRAJECTORY_STRETCH / lp.magnitude * 40);
        tail.lineWidth = lw;
        point.PixelSize = lw;
        transform.localPosition = lp;
        bool isVisible = IsVisible(lp);
        if (isVisible)
            tailWasVisible = tailLength;
        tailPath[tailStart] = (Vector3D) lp;
        if (tailWasVisible > 0)
        {
            // On the first drawn frame every ring slot gets the current position, so the tail
            // starts at zero length instead of from stale points.
            if (!tailInit)
            {
                tailInit = true;
                for (int i = 0; i < tailLength; ++i)
                {
                    tailPath[i] = (Vector3D) lp;
                }
            }
            // The slot after the one just written is the oldest, so passing it as the start makes
            // the mesh run from oldest to newest.
            tail.GenerateMesh(tailPath, (tailStart + 1) % tailLength, tailLength, (Vector3D) lp);
        }
        tailStart++;
        tailStart = tailStart % tailLength;
        tailWasVisible--;
        if (tailWasVisible < 0)
            tailWasVisible = 0;

        var newColor = GetColor(Light.alpha);
        if (newColor != lastColor)
        {
            lastColor = newColor;
            tail.lineColor = lastColor;
            point.UpdateColor(lastColor);
        }
    }

    public override void PrepareForReuse()
    {
        tailInit = false;
        tailWasVisible = 0;
    }

    private bool IsVisible(Vector3 direction)
    {
        return SkyCore.skyViewer.IsVisible((Vector3D) direction, 0.0);
    }

    private Color GetColor(float alpha)
    {
        Color color = Color;
        color.a *= alpha;
        return color;
    }
}
