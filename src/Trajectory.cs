/*
 * Samples a sky object's path around its current date and keeps a line mesh in step with it.
 * Positions and Julian dates are stored in two sorted dictionaries keyed by consecutive integer
 * ids, with larger ids at later dates. ShowTrajectory places id 0 at the current date, and AddTail
 * steps outward so that neighbouring points sit about the same angle apart as seen from the eye.
 * When the date or zoom scale changes, Update has RefreshList resample, trim or extend the ends,
 * and then either rebuilds the mesh or only updates its parameters. Update does nothing until Show
 * has set the object and line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets.Celestia;
using Evrerel.StarWalk;

public class Trajectory
{
    const double MinTimeStep = 0.00001; // in DAYS!
    /// <summary>
    /// A step longer than 36500 days ends that side of the path, and its limit date is recorded.
    /// </summary>
    const double MaxTimeStep = 36500.0; // in DAYS!
    /// <summary>
    /// Target squared angular spacing at scale 1, divided by the scale squared; e.g. at scale 4 the
    /// target is 1/16000.
    /// </summary>
    const double MinSpaceStep = 1.0 / 1000.0;
    const double MaxSqrMagnitude = 1.7592186044416e+13;

    LineMesh _line = null;
    /// <summary>
    /// Ids stay consecutive, which ShiftPositions, RefreshList and FindJDInList rely on when they
    /// take the last id as the first id plus the count, minus one.
    /// </summary>
    SortedDictionary<int, Vector3D> _pos = null;
    SortedDictionary<int, double> _time = null;
    double _JD = 0.0; 
    int _from = 0;
    /// <summary>
    /// _from is the id at or just before the current date; the drawn range runs from _firstVisible
    /// to _lastVisible.
    /// </summary>
    int _firstVisible = 0;
    int _lastVisible = 0;
    bool _fixParents = false;
    ITrajectoryObject _obj = null;
    /// <summary>
    /// Dates where a side stopped for good; the float extremes mean no limit has been found yet,
    /// and RefreshList never extends a side past its limit.
    /// </summary>
    double _JDmin = float.MinValue, _JDmax = float.MaxValue;
    /// <summary>
    /// The shift the stored positions are expressed in; when a new shift arrives, the stored points
    /// move by the old shift minus the new one.
    /// </summary>
    Vector3D _trajectoryShift = Vector3D.zero;

    float opened = 0;
    bool _selected;
    bool _night;
    int _scale = 1;
    AnimatedFloat openingAnimation = new AnimatedFloat();

    /// <summary>
    /// Fractions of the period, matched by Count: index 0 is the visible half-span (120 points),
    /// index 1 the trim target (150), index 2 the generation limit (180).
    /// </summary>
    double[] Part = { 0.4, 0.5, 0.6 };
    int[] Count = { 120, 150, 180 };
    /// <summary>
    /// Update moves the line alpha toward this value; zero starts the fade that ends in
    /// Hide(false).
    /// </summary>
    float targetAlpha = 1.0f;
	
    public Trajectory ()
    {}

    /// <summary>
    /// For the Moon and for missions, the fixed-parents flag is passed to every trajectory call.
    /// </summary>
    static bool NeedToFixParents(SkyObject obj)
    {
        return obj.name == "Moon" || obj.type == SkyObjectType.Mission;
    }
    /// <summary>
    /// True when the object has no trajectory interface or a zero period; every window here is a
    /// fraction of the period.
    /// </summary>
    public static bool BadObject(SkyObject obj)
    {
        var traj = (obj as ITrajectoryObject);
        return traj == null || traj.TrajectoryPeriod(NeedToFixParents(obj)) == 0;
    }
    public void Show(SkyObject obj, bool animated = true)
    {
        ShowTrajectory(obj, NeedToFixParents(obj), animated);
    }
    /// <summary>
    /// Rebuilds all samples from scratch. RefreshList also calls it, without animation, when the
    /// current date falls outside the stored range.
    /// </summary>
    public void ShowTrajectory(SkyObject obj, bool fixParents, bool animated)
    {
        _obj = obj as ITrajectoryObject;
        _fixParents = fixParents;
        if (_obj == null)
            return;

        // The line is reused across calls. An existing child named after the tag under "Sky" is
        // adopted before a new one is made from the prefab.
        if (_line == null)
        {
            var sky = GameObject.Find("Sky");
            string name = "Trajectory " + obj.tag;
            Transform line = sky.transform.FindChild(name);
            if (line == null)
            {
                GameObject lineObject = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Trajectory"));
                if (lineObject == null) return;
                lineObject.name = name;
                line = lineObject.transform;
                line.parent = sky.transform;
            }

            _line = line.GetComponent<LineMesh>();
            UpdateColors(SkyCore.selection.GetSelectedObject == _obj, States.IsNightMode);
        }
        _line.skyObject = obj;
        _line.visibleInInfo = obj.type == SkyObjectType.Mission;
        targetAlpha = _line.alpha = 1.0f;
        _scale = Scale();

        _from = 0;
        _JD = _obj.TrajectoryJD();
        _JDmin = float.MinValue; _JDmax = float.MaxValue;
        _pos = new SortedDictionary<int, Vector3D>();
        _time = new SortedDictionary<int, double>();
        _trajectoryShift = _obj.TrajectoryShift(_fixParents);

        // add the first point (current position)
        _pos[0] = _obj.TrajectoryPosition(_JD, _fixParents, ref _trajectoryShift);
        _time[0] = _JD;
        //
        AddTail(-1, Count[2], ref _JDmin);
        // Each side grows to at most 180 points or 0.6 of the period; a side that hits the step
        // limit records _JDmin or _JDmax.
        AddTail(+1, Count[2], ref _JDmax);
        //
        double period = _obj.TrajectoryPeriod(_fixParents);
        // The first visible span is 0.4 of the period on each side, capped at 120 points; e.g. a
        // 100-day period shows about 40 days either way.
        _firstVisible = System.Math.Max(-Count[0], FindJDInList(_JD - period * Part[0]));
        _lastVisible = System.Math.Min(Count[0], FindJDInList(_JD + period * Part[0]));
        //
        if (animated)
        {
            // Starting at 0 makes LastVisible begin at _firstVisible, so the arc draws in as
            // opened grows.
            opened = 0.0f;
            openingAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, 5.0f);
        }
        else
            opened = 1.0f;
        //
        _line.GenerateMesh(_pos, _from, _firstVisible, LastVisible(), _pos[0]);
        _line.gameObject.SetActive(true);
    }
    /// <summary>
    /// Adds up to count points beyond the first stored id (direction -1) or the last (direction
    /// +1), continuing from that end's date.
    /// </summary>
    private void AddTail(int direction, int count, ref double JDlimit)
    {
        if (direction == 0 || _pos == null || _time == null)
            return;
        double period = _obj.TrajectoryPeriod(_fixParents);
        
        int firstId = _time.Keys.First();
        int lastId = firstId + _time.Count - 1;
        double JDring = _time.Count > 0 ? _time[direction < 0 ? firstId : lastId] : _JD;
        // A side that already reaches past 0.6 of the period gets no new points.
        if (System.Math.Abs(JDring - _JD) > period * Part[2] )
            return;
        
        Vector3D pos = _obj.TrajectoryPosition(JDring, _fixParents, ref _trajectoryShift);
		// Distances are measured from the observer camera in info view, and from the navigator's
		// observer position otherwise.
		var eyePosition = _line.visibleInInfo ? SkyCore.skyViewer.ObserverCameraPosition : SkyCore.navigator.GetObserverPosition();
        double sqrObjectEye = Vector3D.SqrDistance(ref pos, ref eyePosition);
        double desiredSqrStep = MinSpaceStep / ((double)_scale * _scale);

        // dt carries over from one point to the next, so after the first few points it usually
        // starts close to the right size.
        double dt = MinTimeStep;
        for (int i = 0; i < count; ++i)
        {
            // rel records whether dt was last shrunk (-1) or grown (1) for this point; once it has
            // moved one way it cannot turn back, which stops it bouncing around the target band.
            int rel = 0;
            for (; ; )
            {
                if (dt > MaxTimeStep)
                {
                    JDlimit = JDring;
                    return;
                }

                Vector3D newpos = _obj.TrajectoryPosition(JDring + direction*dt, _fixParents, ref _trajectoryShift);
                double sqrPosStep = Vector3D.SqrDistance(ref pos, ref newpos);
                // Outside info view, 95% of the step's squared component along the line of sight
                // is taken off, so motion toward or away from the eye hardly counts.
                if (!_line.visibleInInfo)
                {
                    double dotPosObserver = Vector3D.Dot(pos - newpos, pos - eyePosition);
                    sqrPosStep -= dotPosObserver * dotPosObserver / sqrObjectEye * 0.95;
                }
                // The squared step over the squared eye distance approximates the squared angle;
                // it is accepted between half and twice the target.
                double sqrSpaceStep = sqrPosStep / sqrObjectEye;

                if (sqrSpaceStep > desiredSqrStep * 2 && rel <= 0)
                {
                    // For roughly straight motion, a squared step 4 times the target falls to
                    // about 2.56 and then 1.64 times it, so it is accepted after two shrinks.
                    dt /= 1.25;
                    rel = -1;
                    continue;
                }
                else if (sqrSpaceStep < desiredSqrStep / 2 && rel >= 0)
                {
                    dt *= 1.25;
                    rel = 1;
                    continue;
                }
                else
                {
                    pos = newpos;
					sqrObjectEye = Vector3D.SqrDistance(ref pos, ref eyePosition);
                    // When a point goes too far from the eye, the limit is recorded. Going
                    // backward stops at once, but going forward searches on with a growing dt,
                    // unlocked even if it had shrunk, until a nearer point or MaxTimeStep.
                    if (sqrObjectEye > MaxSqrMagnitude)
                    {
                        JDlimit = JDring;
                        if (direction < 0)
                            return;
                        rel = 0;
                        continue;
                    }
                    break;
                }
            }
            JDring += direction * dt;

            // The point is kept only while its date stays within 0.6 of the period.
            if (System.Math.Abs(JDring - _JD) > period* Part[2])
                break;

            // New ids continue outward from the ends read at entry, which keeps the keys
            // consecutive.
            int id = direction < 0 ? firstId - 1 - i : lastId + 1 + i;
            _pos[id] = pos;
            _time[id] = JDring;
        }
    }

    /// <summary>
    /// Moves every stored point by the old shift minus the new one and adopts the new shift; does
    /// nothing when the shift is unchanged or nothing is stored.
    /// </summary>
    void ShiftPositions(Vector3D trajectoryShift)
    {
        if (_pos.Count > 0 && _trajectoryShift != trajectoryShift)
        {
            Vector3D shiftDelta = _trajectoryShift - trajectoryShift;
            _trajectoryShift = trajectoryShift;
            
            int firstId = _pos.Keys.First ();
            int lastId = firstId + _pos.Count;
            for (int i = firstId; i != lastId; ++i)
                _pos[i] += shiftDelta;
        }
    }

    /// <summary>
    /// Fits the samples to the current date and scale. Returns true when points were added or
    /// resampled or the whole set was rebuilt, so that Update regenerates the mesh instead of only
    /// updating parameters.
    /// </summary>
    private bool RefreshList(int scale, Vector3D trajectoryShift)
    {
        bool dirty = false;
        if (_time.Count > 0 && _scale != scale)
        {
            // Trajectories that skip this keep their old _scale, so they try again on later
            // frames.
            if (UnityEngine.Random.Range(0, SkyCore.TrajectoryCount()) == 0)	// only 1/TrajectoryCount () of all trajectories should be refreshed
            {
                var newPosList = new SortedDictionary<int, Vector3D>();
                var newTimeList = new SortedDictionary<int, double>();
                Vector3D shiftDelta = _trajectoryShift - trajectoryShift;
				int oldFirstId = _time.Keys.First ();
                
                // Scales are powers of two, so tscale is an exact integer ratio.
                if (scale < _scale)
                {
                    // generate less points by linear interpolation of vectors
                    int tscale = _scale / scale;
                    // Zooming out keeps every tscale-th point from the first id and renumbers them
                    // from 0; e.g. 300 points at ratio 2 keep 150. The shift delta is applied here
                    // directly.
                    int count = _time.Count / tscale;

					int newI = 0;
					int oldI = oldFirstId;
					for (; newI != count; newI ++, oldI += tscale)
					{
						newPosList[newI] = _pos[oldI] + shiftDelta;
						newTimeList[newI] = _time[oldI];
					}
                }
                else
                {
                    // generate more points by interpolating previous vectors additionally
                    int tscale = scale / _scale;
                    // Zooming in puts old point k at new id k*tscale and fills the gaps; e.g. 5
                    // points at ratio 2 become 9 ids. Only ids within 150 of the current point's
                    // new id are built.
                    int count = _time.Count * tscale - tscale + 1;
                    int desiredCenter = (_from - oldFirstId) * tscale;
                    int from = System.Math.Max(0, desiredCenter - Count[1]);
                    int to = System.Math.Min(count, desiredCenter + Count[1] + 1);

                    for (int newI = from; newI != to; ++newI)
                    {
                        int fmod = (newI % tscale);
                        int relI = oldFirstId + newI / tscale;
                        if (fmod == 0)
                        {
                            newPosList[newI] = _pos[relI] + shiftDelta;
                            newTimeList[newI] = _time[relI];
                        }
                        else
                        {
                            // A gap point is sampled afresh at a date between its neighbours; with
                            // tscale 4 and fmod 1 that date is 3/4 of the earlier plus 1/4 of the
                            // later.
                            double newT = (_time[relI] * (tscale - fmod) + _time[relI + 1] * fmod) / tscale;
                            newPosList[newI] = _obj.TrajectoryPosition(newT, _fixParents, ref trajectoryShift);
                            newTimeList[newI] = newT;
                        }
                    }
                }
                _pos = newPosList;
                _time = newTimeList;
                _scale = scale;
                _trajectoryShift = trajectoryShift;
                dirty = true;
            }
        }
        
        // If the stored dates no longer bracket _JD after resampling, everything is rebuilt around
        // it.
        if (_time.Count == 0 ||
		    _JD < _time[_time.Keys.First()] || 
		    _JD > _time[_time.Keys.First () + _time.Count - 1])
        {
            // current data doesn't cover current time range
            ShowTrajectory(_obj as SkyObject, _fixParents, false);
            return true;
        }

        _from = FindJDInList(_JD);
        double period = _obj.TrajectoryPeriod(_fixParents);
        double JDVeryOld = _JD - period * Part[2];
        double JDOld = _JD - period * Part[1];
        double JDBefore = _JD - period * Part[0];
        double JDAfter = _JD + period * Part[0];
        double JDNew = _JD + period * Part[1];
        double JDVeryNew = _JD + period * Part[2];
        // The ends use hysteresis. A side is trimmed only once it passes 180 points or 0.6 of the
        // period. It is extended only while it is under 120 points and under 0.4, and not at its
        // limit date.
        int fromVeryOld = _from - Count[2];
        int fromOld = _from - Count[1];
        int fromBefore = _from - Count[0];
        int fromAfter = _from + Count[0];
        int fromNew = _from + Count[1];
        int fromVeryNew = _from + Count[2];
        int firstId = _time.Keys.First ();
        int lastId = firstId + _time.Count - 1;

        // first we need to check how many items we might remove because they are too old
        if (firstId < fromVeryOld || _time[firstId] < JDVeryOld)	// even very old
        {
            // Removes from the old end while an id lies more than 150 points before _from or its
            // date is older than 0.5 of the period.
            for (int i = firstId; i < fromOld || _time[i] < JDOld; ++i)
            {
                // this item is old
                _pos.Remove(i);
                _time.Remove(i);
            }
        }
        else if (firstId > fromBefore && _time[firstId] > JDBefore && _time[firstId] > _JDmin)
        {
            // Stored points are moved to the current shift first, because AddTail continues from
            // them.
            ShiftPositions(trajectoryShift);
            AddTail(-1, Count[2], ref _JDmin);
            dirty = true;
        }
        
        // now try the same with newer items
        if (lastId > fromVeryNew || _time[lastId] > JDVeryNew)	// even very new
        {
            for (int i = lastId; i > fromNew || _time[i] > JDNew; --i)
            {
                // this item is new
                _pos.Remove(i);
                _time.Remove(i);
            }
        }
        else if (lastId < fromAfter && _time[lastId] < JDAfter && _time[lastId] < _JDmax)
        {
            ShiftPositions(trajectoryShift);
            AddTail(+1, Count[2], ref _JDmax);
            dirty = true;
        }
        
        // Outside info view, the visible half-span shrinks once UniversalTan drops below 0.15;
        // e.g. 0.03 keeps 0.2 of it.
        double partT = period * Part[0];
        if (!_line.visibleInInfo)
            partT *= System.Math.Min(1.0, SkyCore.skyViewer.UniversalTan / 0.15);
        _firstVisible = System.Math.Max(fromBefore, FindJDInList(_JD - partT));
        _lastVisible = System.Math.Min(fromAfter, FindJDInList(_JD + partT));

        return dirty;
    }

    /// <summary>
    /// Binary search that relies on dates rising with id. Returns the last id dated at or before
    /// JD, the first id when JD is earlier than all, the last id when it is later, and 0 when
    /// empty.
    /// </summary>
    private int FindJDInList(double JD)
    {
        if (_time.Count == 0)
            return 0;
		int start = _time.Keys.First();
		int end = start + _time.Count - 1;
        if (JD <= _time[start]) return start; // just in case
        if (JD >= _time[end]) return end; // just in case
        
        while (end > start + 1)
        {
            int mid = (start + end) / 2;
            if (JD < _time[mid])
                end = mid;
            else start = mid;
        }
        return start;
    }

    /// <summary>
    /// When animated, only the target alpha drops. Update fades the line and then calls this
    /// without animation, which destroys the line object and clears the samples.
    /// </summary>
    public void Hide(bool animated)
    {
        targetAlpha = 0.0f;
        if (animated) return; // the object will hide himself when animation was done
        if (_line != null)
        {
			_line.gameObject.SetActive(false);
            Object.Destroy(_line.gameObject);
            _line = null;
        }
        _obj = null;
        _pos = null;
        _from = _firstVisible = _lastVisible = 0;
        opened = 0.0f; 
    }

    /// <summary>
    /// Zero once the line has been destroyed.
    /// </summary>
    public float Alpha { get { return _line == null ? 0.0f : _line.alpha; } }

    /// <summary>
    /// Power-of-two zoom level from 0.7071 divided by UniversalTan, plus 0.5, clamped to
    /// 1..268435456; e.g. UniversalTan 0.1 gives 7.57, then 7, then 8.
    /// </summary>
    int Scale()
    {
        return Mathf.NextPowerOfTwo((int)MathEx.clamp(0.7071 / SkyCore.skyViewer.UniversalTan + 0.5, 1.0, 268435456.0));
    }

    /// <summary>
    /// The first 5% of opened moves the end from _firstVisible to _from, and the rest from _from to
    /// _lastVisible; e.g. opened 0.025 is halfway to _from.
    /// </summary>
    int LastVisible()
    {
        float start = 0.05f;
        if (opened < start)
            return (int)(_firstVisible + (_from - _firstVisible) * opened / start);
        else
            return (int)(_from + (_lastVisible - _from) * (opened - start) / (1.0f - start));
    }

    public void Update()
    {
        if (_obj == null || _line == null || _pos.Count == 0)
            return;

        MathEx.go_to(ref _line.alpha, targetAlpha, Time.deltaTime);
        if (_line.alpha == 0 && targetAlpha == 0)
        {
            Hide(false);
            return;
        }

        var selected = SkyCore.selection.GetSelectedObject == _obj;
        if (_selected != selected || _night != States.IsNightMode)
            UpdateColors(selected, States.IsNightMode);

        // check visibility and calculate alphas
        double JD = _obj.TrajectoryJD();
        // Nothing after this runs while the date, the scale and the opening animation are all
        // unchanged.
        int scale = Scale();
        // optimization
        if (JD == _JD && scale == _scale && !openingAnimation.Processing)
            return;

        // update opening animation
        if (openingAnimation.Processing)
            opened = openingAnimation.Update(Time.deltaTime);

        _JD = JD;
        // A fresh shift is read each frame; the non-rebuild path passes the difference from the
        // stored shift so that the mesh can be offset.
        Vector3D trajectoryShift = _obj.TrajectoryShift(_fixParents);
        Vector3D pos = _obj.TrajectoryPosition(_JD, _fixParents, ref trajectoryShift);

        if (RefreshList(scale, trajectoryShift))
        {
            _line.GenerateMesh(_pos, _from, _firstVisible, LastVisible(), pos);
        }
        else
            _line.RefreshParameters(_from, _firstVisible, LastVisible(), pos, _trajectoryShift - trajectoryShift);
    }

    /// <summary>
    /// Stores the state so that Update recolors only on change; the style keys look like
    /// "lineSelectedColor" or "dotUnselectedColor".
    /// </summary>
    void UpdateColors(bool selected, bool night)
    {
        _selected = selected;
        _night = night;

        string nameKey = _selected ? "SelectedColor" : "UnselectedColor";
        _line.lineColor = Styles.Instance.ColorByKey("line" + nameKey);
        _line.dotColor = Styles.Instance.ColorByKey("dot" + nameKey);
    }
}
