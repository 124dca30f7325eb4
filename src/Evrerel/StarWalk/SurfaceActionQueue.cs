using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.StarWalk {

	/// <summary>
	/// Queue of surface actions played one after another
	/// </summary>
	class SurfaceActionQueue {
		/// <summary>
		/// Start each action with new non-zero priority 
		/// The bigger priority, the faster action must be played
		/// </summary>
		int currentPriority = 0;

		/// <summary>
		/// The BaseBody that "owns" queue, so must process it!
		/// </summary>
		BaseBody ownerBody = null;

		/// <summary>
		/// The action that playing right now.
		/// After finishing it must be null and next action started -
		/// which is done in Dequeue
		/// </summary>
		SurfaceAction currentAction = null;

		/// <summary>
		/// List of actions, prior [0] is first to execute
		/// </summary>
		List<SurfaceAction> q = new List<SurfaceAction>();

		/// <summary>
		/// Assign owner on creation
		/// </summary>
		/// <param name="body">owner BaseBody</param>
		public SurfaceActionQueue(BaseBody body) {
			ownerBody = body;
		}

		/// <summary>
		/// Update priority when ne action needed
		/// </summary>
		public void UpdatePriority() {
			currentPriority++;
		}

		/// <summary>
		/// Remove first element from queue
		/// </summary>
		public void Dequeue() {
			q.RemoveAt(0);
		}

		/// <summary>
		/// Peek the first one to give it to BaseBody
		/// </summary>
		/// <returns>first SurfaceAction</returns>
		public SurfaceAction Peek() {
			return q [0];
		}

		/// <summary>
		/// Enqueue wit priority = "current", actual for last triggered action
		/// and then sort to keep most prior at start of list.
		/// Different surfaces are sorted independently
		/// </summary>
		/// <param name="action"></param>
		public void Enqueue(SurfaceAction action) {
			// Each action takes the priority current at enqueue time, so actions enqueued before
			// the next UpdatePriority share one priority and are ordered by the surface rules
			// below.
			action.priority = currentPriority;
			q.Add (action);
			// List.Sort is not stable, so actions that compare as 0 may swap order on any enqueue.
			q.Sort (delegate (SurfaceAction x, SurfaceAction y) {
				return ComparePriority (x, y);
			});
		}

		/// <summary>
		/// Gets the action list in '+0+0-0+0+1' manner
		/// </summary>
		/// <value>The description.</value>
		public string Description {
			get {
				string res = string.Empty;
				for (int i = 0; i < q.Count; i++) {
					res += q[i].Description;
				}
				return res;
			}
		}

		/// <summary>
		/// Start processing queue if current action empty
		/// </summary>
		public void Launch() {
			if (currentAction == null) {
				ProcessActionQueue();
			}
		}

		/// <summary>
		/// Helps in sorting
		/// </summary>
		/// <returns>-1,0,1</returns>
		/// <param name="x">The first SurfaceAction.</param>
		/// <param name="y">The second SurfaceAction.</param>
		private int ComparePriority(SurfaceAction x, SurfaceAction y) {
			bool isX_Main = ownerBody.IsMainSurface (x.SurfaceName);
			bool isY_Main = ownerBody.IsMainSurface (y.SurfaceName);
			bool x_up = x.Open;
			bool y_up = y.Open;

			// Lower priority sorts first, so older action batches play before newer ones.
			if (x.priority != y.priority) {
				if (x.priority < y.priority) {
					return -1;
				} else {
					return 1;
				}
			}

			// Within one priority, an opening action sorts after a closing one when both are main
			// or both are not main.
			if (isX_Main == isY_Main) {
				if (x_up == y_up) {
					// unordered
					return 0;
				} else {
					// open always prior
					if (x_up) {
						return 1;
					} else {
						return -1;
					}
				}
			} else {
				// Between a main and a non-main surface the order is decided by whether the
				// non-main action opens: if it opens it goes after the main one, otherwise before.
				if (!isX_Main) {
					// open always prior
					if (x_up) {
						return 1;
					} else {
						return -1;
					}
				} else {
					// open always prior
					if (y_up) {
						return -1;
					} else {
						return 1;
					}
				}
			}
		}

		public int Count {
			get {
				return q.Count;
			}
		}

		/// <summary>
		/// Removes first surface with negative description
		/// like [+Sphere +Tail -Sphere +Cardinal], where -Sphere
		/// can be anywhere, but [-Sphere +Tail] couldn't be reduced
		/// </summary>
		public void Optimize(int recursiveLayer) {
			Debug.Log ("Queue before optimization: " + Description);
			for (int i = 0; i < q.Count; ++i) {
				for (int j = i + 1; j < q.Count; ++j) {
					if (q[i].SurfaceName == q[j].SurfaceName && q[i].Open != q[j].Open) {
						
						BaseSurface surface = ownerBody.GetSurface(q[i].SurfaceName);
						// If the surface is already in the state the later action leaves it in,
						// both actions cancel out; otherwise only the earlier one is dropped.
						if (surface.gameObject.activeSelf == q[j].Open) {
							// at this time these 2 action is useless
							q.RemoveAt (j);
							q.RemoveAt (i);
						} else {
							// second has no matter at this point
							q.RemoveAt (i);
						}
			
						// Indices are stale after RemoveAt, so the scan restarts recursively;
						// deeper layers return right after their own restart.
						Optimize (recursiveLayer + 1);

						if (recursiveLayer > 0) {
							// problem fixed in recursive
							return;
						}
					}
				}
			}

			// Only the top call checks the playing action; a queued opposite action for its
			// surface replaces it and starts at once.
			if (recursiveLayer == 0 && q.Count > 0 && currentAction != null) {
				// check in current first action in q
				for (int i = 0; i < Count; ++i) {
					if (currentAction.SurfaceName == q[i].SurfaceName && currentAction.Open != q[i].Open) {
						currentAction = q[i];
						q.RemoveAt (i);
						StartCurrentAction ();
					}
				}
			}
		}

		/// <summary>
		/// Peek and dequeue the process and start action
		/// </summary>
		private void ProcessActionQueue() {
			// Nothing starts until the owner is ready; a later Launch or OnActionFinish must
			// retry.
			if (!ownerBody.IsReady) {
				return;
			}
			if (currentAction == null || !currentAction.Playing) {
				if (Count > 0) {
					currentAction = Peek ();
					Dequeue ();
				}
			}
			StartCurrentAction ();
		}

		/// <summary>
		/// Start current action callbacking OnActionFinish
		/// </summary>
		private void StartCurrentAction() {
			if (currentAction != null && !currentAction.Playing) {
				// get surface by name
				BaseSurface surface = ownerBody.GetSurface (currentAction.SurfaceName);
				Debug.Log ("Launch " + currentAction.Description);
				currentAction.Playing = true;
				// action finished callback
				surface.VisibilityChangeFinished = OnActionFinish;
				surface.Launch (currentAction.Open);
			}
		}

		/// <summary>
		/// Callback from assigned surface on end playing
		/// Peek and dequeue process after action finish
		/// </summary>
		public void  OnActionFinish () {
			// The owner is notified before currentAction is cleared and the next action is taken.
			ownerBody.SurfaceActionFinished (currentAction);
			currentAction = null;
			ProcessActionQueue ();
		}
	}
}
