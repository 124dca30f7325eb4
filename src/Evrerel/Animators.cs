/*
 * Builds small frame-driven animations from closures: a one-shot action, a linear tween of a
 * float, and sequential or concurrent groups of other animators. A caller pumps the root with
 * Update(deltaTime) each frame. Groups forward that call to their children and read each child's
 * HasEnded to decide when to move on or finish. Ended animators ignore further updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel {
    public abstract class Animator {
        public abstract bool HasEnded { get; }

        protected abstract void UpdateImpl(float deltaTime);

        /// <summary>
        /// UpdateImpl runs only while HasEnded is false, which also keeps QueueAnimator from
        /// indexing past its last child.
        /// </summary>
        public void Update(float deltaTime) {
            if (HasEnded) {
                return;
            }
            UpdateImpl(deltaTime);
        }

        public static Animator Single(Action action) {
            return new SingleAnimator(action);
        }

        public static Animator Lerp(float x0, float x1, float speed, Action<float> action) {
            return new LerpAnimator(x0, x1, speed, action);
        }

        public static Animator Queue(params Animator[] animators) {
            return new QueueAnimator(animators);
        }

        public static Animator Parallel(params Animator[] animators) {
            return new ParallelAnimator(animators);
        }
    }

    internal class LerpAnimator : Animator {
        private float _x0;
        private float _x1;
        private float _currentTime;
        private float _duration;
        private Action<float> _action;

        public LerpAnimator(float x0, float x1, float speed, Action<float> action) {
            _x0 = x0;
            _x1 = x1;
            _currentTime = 0;
            // Duration is distance over speed: going from 0 to 10 at speed 20 takes 0.5 time
            // units.
            _duration = Math.Abs(x0 - x1) / speed;
            _action = action;
        }

        public override bool HasEnded {
            // Not before time has passed, so that equal ends (a duration of 0) still get an update.
            get { return _currentTime > 0 && _currentTime >= _duration; }
        }

        protected override void UpdateImpl(float deltaTime) {
            _currentTime += deltaTime;
            // In that example, an update of 0.2 passes Lerp(0, 10, 0.4) = 4. A further 0.4 reaches
            // 0.6, past the duration, so exactly x1 = 10 is passed rather than an overshooting
            // value.
            _action(_currentTime >= _duration ? _x1 : Mathf.Lerp(_x0, _x1, _currentTime / _duration));
        }
    }

    internal class SingleAnimator : Animator {
        private bool _hasEnded;
        private Action _action;

        public SingleAnimator(Action action) {
            _hasEnded = false;
            _action = action;
        }

        public override bool HasEnded {
            get { return _hasEnded; }
        }

        protected override void UpdateImpl(float deltaTime) {
            // Marked ended before the action runs, so the action is invoked once even if it
            // updates this animator again.
            _hasEnded = true;
            _action();
        }
    }

    internal class QueueAnimator : Animator {
        private Animator[] _animators;
        private int _currentAnimatorIndex;

        public QueueAnimator(params Animator[] animators) {
            _animators = animators;
            _currentAnimatorIndex = 0;
        }

        public override bool HasEnded {
            get { return _currentAnimatorIndex >= _animators.Length; }
        }

        /// <summary>
        /// Only one child runs per frame, and time left over when a child ends is not passed on, so
        /// the next child starts on the following Update. An empty queue counts as ended from the
        /// start.
        /// </summary>
        protected override void UpdateImpl(float deltaTime) {
            CurrentAnimator.Update(deltaTime);
            if (CurrentAnimator.HasEnded) {
                _currentAnimatorIndex++;
            }
        }

        private Animator CurrentAnimator {
            get {
                return _animators[_currentAnimatorIndex];
            }
        }
    }

    internal class ParallelAnimator : Animator {
        private Animator[] _animators;

        public ParallelAnimator(params Animator[] animators) {
            _animators = animators;
        }

        public override bool HasEnded {
            // Ends once all children have ended, which holds at once for an empty array.
            get { return _animators.All(x => x.HasEnded); }
        }

        protected override void UpdateImpl(float deltaTime) {
            foreach (var animator in _animators) {
                animator.Update(deltaTime);
            }
        }
    }
}
