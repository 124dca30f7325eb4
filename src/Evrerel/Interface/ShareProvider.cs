/*
 * Static hooks through which other code supplies the cameras used for screenshots and the link for
 * sharing messages; each getter calls its delegate when one is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface {
    public static class ShareProvider {
        public delegate List<Camera> GetScreenshotCamerasDelegate();
        public static GetScreenshotCamerasDelegate GetScreenshotCamerasImpl { get; set; }
        public static List<Camera> GetScreenshotCameras() {
            if (GetScreenshotCamerasImpl != null) {
                return GetScreenshotCamerasImpl();
            }
            // With no delegate set, callers get null here and an empty string from
            // GetSharingMessageLink.
            return null;
        }

        public delegate string GetSharingMessageLinkDelegate();
        public static GetSharingMessageLinkDelegate GetSharingMessageLinkImpl { get; set; }
        public static string GetSharingMessageLink() {
            if (GetSharingMessageLinkImpl != null) {
                return GetSharingMessageLinkImpl();
            }
            return string.Empty;
        }
    }
}
