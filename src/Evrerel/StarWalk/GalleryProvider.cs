using System;
using System.Collections.Generic;
using MiniJSON;
using System.IO;
using UnityEngine;
using Evrerel.Network;

namespace Evrerel.StarWalk {
    /// <summary>
    /// Gallery desription.
    /// </summary>
    public class GalleryPictureData
    {
        public string id;
        public int[][] sizes;
        public string name;
        public string descp;
        public string copyright;
        
        public GalleryPictureData(string id, int[][] sizes, string name, string descp, string copyright) {
            this.id = id;
            this.sizes = sizes;
            this.name = name;
            this.descp = descp;
            this.copyright = copyright;
        }
    }

    /// <summary>
    /// Gallery provider.
    /// </summary>
	public class GalleryProvider
	{
		/// <summary>
		/// Filled by ParseJSONGallery in server row order; cleared by UpdateGallery before every
		/// refresh, so readers may see it empty while a download is pending.
		/// </summary>
		public List<GalleryPictureData> galleryDescription = new List<GalleryPictureData>();
		/// <summary>
		/// Maps a gallery tag to the inode id string used in the "inodes/" URL; values are integers
		/// re-rendered as text.
		/// </summary>
		public Dictionary<string, string> galleryTags = new Dictionary<string, string>();

		public Action galleryTagsUpdated;
        public Action<String> galleryUpdated;
		
		private string newServerUrl = "http://gallery.server.example/-/";
		private string cdnUrl = "http://cdn.gallery.example/-/";
		
		/// <summary>
		/// Callback URL downloading items.
		/// </summary>
		public HashSet<string> downloadingItems = new HashSet<string>();
		/// <summary>
		/// Keyed by the temp file path, not the image id, so thumb and full-size downloads of one
		/// image keep separate callback lists.
		/// </summary>
		public Dictionary<string, GalleryProvider.PictureDownloadCallback> downloadCompleteCallbacks = new Dictionary<string, GalleryProvider.PictureDownloadCallback>();
		
		public class PictureDownloadCallback
		{
			public event Action<string> PictureDownloaded;
			/// <summary>
			/// Subscribers are cleared after firing, so each registered callback runs at most once
			/// per download.
			/// </summary>
			public void FireEvent(string imageId) {
				if (PictureDownloaded != null) {
					PictureDownloaded(imageId);
				}
				PictureDownloaded = null;
			}
		}
		
		private static GalleryProvider instance = null;
		public static GalleryProvider Instance {
			get {
				if (instance == null) {
					instance = new GalleryProvider();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Updating gallery tags JSON.
		/// </summary>
		public void UpdateGalleryTags() {
			// Cleared before the download starts, so the tag list stays empty until the new file
			// parses successfully.
			galleryTags.Clear();
			string gallery_tags_url = newServerUrl + "tags/";
			string tag_path = Path.Combine(GalleryDir(), "tags");
			
			DownloadFile.EnqueueLoad(new Uri(gallery_tags_url), tag_path, delegate(DownloadFile.DownloadStatus status) {
				if (status == DownloadFile.DownloadStatus.Success)
				{
					ParseJSONGalleryTags(tag_path);
				}
			});
		}
		
		/// <summary>
		/// Caches gallery tags.
		/// </summary>
		/// <param name="path">Path.</param>
		private void ParseJSONGalleryTags(string path) {
			string json = null;
			
			try {
				json = Utils.ReadAllText(path);
				Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
				if (obj == null)
					return;
				
				List<object> rows = obj["rows"] as List<object>;
				if (rows != null) {
					// A row that is not a dictionary, or lacks "key" or "value", throws and aborts
					// the whole parse through the catch below.
					foreach (Dictionary<string, object> row in rows) {
						string key = row["key"] as string;
						string val = Convert.ToInt32(row["value"]).ToString();
						galleryTags[key] = val;
					}
				}
				
				// Fires even when "rows" is missing; throws (and is caught) if nobody subscribed,
				// since the delegate is invoked without a null check.
				galleryTagsUpdated();
			} catch (Exception) {
				UnityEngine.Debug.Log("Gallery provider: can't parse tags");
			}
		}
		
		/// <summary>
		/// Update gallery by tag.
		/// </summary>
		/// <param name="objectGalleryName">Gallery tag.</param>
		public void UpdateGallery(string objectGalleryName) {
            // clearing previous gallery if any.
            galleryDescription.Clear();
			// With no tags yet, this call re-runs itself once, when tags arrive; the handler
			// removes itself, and tags that come back empty end the update there.
			if (galleryTags.Count == 0) {
				// if we don't have tags cached then download them first.
				Action tagsUpdated = null;
				tagsUpdated = delegate() {
					galleryTagsUpdated -= tagsUpdated;
					if (galleryTags.Count > 0) UpdateGallery(objectGalleryName);
				};
				galleryTagsUpdated += tagsUpdated;
				UpdateGalleryTags();
			} else if (galleryTags.ContainsKey(objectGalleryName)) {
				// if we have updated tags check that our tag is there and update gallery.
				string url = newServerUrl + "inodes/" + galleryTags[objectGalleryName];
				string json_path = Path.Combine(GalleryDir(), objectGalleryName + ".json");
				// The tag comes from outside and is used as a file name; a tag containing ".." or
				// separators could resolve outside the cache folder, so such tags are refused.
				if (!IsInsideGalleryDir(json_path)) {
					UnityEngine.Debug.Log("Gallery provider: invalid gallery tag");
					return;
				}
				
				DownloadFile.EnqueueLoad(new Uri(url), json_path, delegate(DownloadFile.DownloadStatus status) {
					if (status == DownloadFile.DownloadStatus.Success)
					{
						ParseJSONGallery(json_path, objectGalleryName);
					}
				});
			}
		}
		
		/// <summary>
		/// Process gallery json.
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="objectGalleryName">Gallery tag.</param>
		private void ParseJSONGallery(string path, string objectGalleryName) {
			string json = null;
			
			try {
				json = Utils.ReadAllText(path);
				Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
				if (obj == null)
					return;
				
				List<object> rows = obj["rows"] as List<object>;
				if (rows != null) {
					foreach (Dictionary<string, object> row in rows) {
						Dictionary<string, object> doc = row["doc"] as Dictionary<string, object>;
						Dictionary<string, object> attaches = doc["_attachments"] as Dictionary<string, object>;
						
						// Entries carrying a "video" attachment are left out of the picture
						// gallery.
						if (attaches.ContainsKey("video"))
						{
							continue;
						}
						
						string id = row["id"] as string;
						string name = null;
						string descp = null;
						string copyright = null;
						
						if (doc.ContainsKey("name"))
							name = doc["name"] as string;
						
						if (doc.ContainsKey("description"))
							descp = doc["description"] as string;
						
						if (doc.ContainsKey("copyright"))
							copyright = doc["copyright"] as string;
						
						List<int[]> sizes = new List<int[]>();				
						
						// Attachment keys of the form "WIDTHxHEIGHT" become available sizes, e.g.
						// "1024x768" gives {1024, 768}; any other key is ignored.
						foreach (string res in attaches.Keys)
						{
							string[] xy = res.Split('x');
							if (xy.Length != 2)
								continue;
							
							int[] t = new int[2];
							if (int.TryParse(xy[0], out t[0]) &&
								int.TryParse(xy[1], out t[1])) {
								sizes.Add(t);
							}
						}
						
                        galleryDescription.Add(new GalleryPictureData(id, sizes.ToArray(), name, descp, copyright));
					}
				}
                // Throws, and is logged as a parse failure, if no handler is subscribed.
                galleryUpdated(objectGalleryName);
			} catch (Exception) {
				UnityEngine.Debug.Log("Gallery provider: can't parse json");
			}
		}

        /// <summary>
        /// Gallery data directory
        /// </summary>
        private static string _galleryDir = null;
        private static string GalleryDir() {
            if (_galleryDir==null) {
                _galleryDir = Path.Combine(Application.temporaryCachePath, "Gallery");
                if (!Directory.Exists(_galleryDir))
                    Directory.CreateDirectory(_galleryDir);
            }
            return _galleryDir;
        }

        private static bool IsInsideGalleryDir(string path) {
            // A trailing separator is forced onto the base path, so a sibling folder such as
            // "Gallery2" does not pass the prefix test.
            string baseDir = Path.GetFullPath(GalleryDir()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal);
        }
		
		/// <summary>
		/// Calculates final URL for picture depends on screen resolution.
		/// </summary>
		/// <returns>Direct URL.</returns>
		/// <param name="imageId">StarWalk's image ID.</param>
		/// <param name="isThumb">If set to <c>true</c> is a thumb.</param>
		private string imageUrl(string imageId, bool isThumb) {
            // Expects imageId to be in galleryDescription; otherwise FindIndex returns -1 and the
            // indexer throws.
            int imgIndex = galleryDescription.FindIndex(delegate(GalleryPictureData gpd) {
                return gpd.id==imageId;
            });
            GalleryPictureData picData = galleryDescription[imgIndex];
            // find sizes for bigger image.
            int bestSquare = 0;
            int lessSquare = int.MaxValue;
            int[] bestSize = null;
            int[] lessSize = null;
            foreach (int[] data in picData.sizes) {
                if (data.Length!=2) continue;
                int size = data[0] * data[1];
                // calculate the best size.
                if (Math.Max(data[0],data[1]) <= Math.Max(ImageSize[0], ImageSize[1])) {
                    if (Math.Min(data[0],data[1]) <= Math.Min(ImageSize[0], ImageSize[1])) {
                        if (size > bestSquare) {
                            bestSize = data;
                            bestSquare = size;
                        }
                    }
                }
                // find smallest image as res image
                if (size < lessSquare) {
                    lessSize = data;
                    lessSquare = size;
                }
            }
            // if we didn't find any response.
            if (bestSize==null)
                bestSize = lessSize;
            // for thumb
            if (isThumb==true) {
                float ratio = (float)bestSize[0] / (float)bestSize[1];
                int thumbSizepx = (int)(ThumbSize.x * Utils.PixelScale(1));
                int thumbSquareModule = Int32.MaxValue;
                foreach (int[] data in picData.sizes) {
                    if (data.Length!=2) continue;
                    int thumbSquareModuleCurrent = Math.Abs(Math.Min(data[0],data[1])-thumbSizepx);
                    if (thumbSquareModuleCurrent<=thumbSquareModule) {
                      if (Math.Abs((float)data[0]/(float)data[1] - ratio) < 0.05F) {
                            bestSize = data;
                            thumbSquareModule = thumbSquareModuleCurrent;
                      }
                    }
                }
                    
            }
            return cdnUrl + imageId + "/" + bestSize[0].ToString() + "x" + bestSize[1].ToString();
			
		}
		        /// <summary>
        /// Returns the dummy path.
        /// </summary>
        /// <returns>Path for dummy.</returns>
        /// <param name="isThumb">Is this thumbnail.</param>
        public static string dummyResourcePath(bool isThumb)
        {
            if (isThumb==true) {
                // Thumb dummy names use the width of DummyThumbSize, e.g. "dummy_210" on near-4:3
                // screens.
                return "Textures/Gallery/dummy_" + DummyThumbSize.x;
            }
            // for largo image.
            switch (ScreenProportions) {
                case 0:
                    return "Textures/Gallery/dummy_" + 1024;
                case 1:
                    return "Textures/Gallery/dummy_" + 480;
                case 2:
                    return "Textures/Gallery/dummy_" + 568;
                default:
                    return "Textures/Gallery/dummy_" + 480;
                
            }
        }
		
		/// <summary>
		/// Returns the image path.
		/// </summary>
		/// <returns>Path to cache.</returns>
		/// <param name="imageId">Image identifier.</param>
		/// <param name="isThumb">Is thumbnail.</param>
		/// <param name="isTemp">Is temporary.</param>
		public static string imagePath(string imageId, bool isThumb, bool isTemp) {
			// The image id is joined into a file path, so the containment check below rejects ids
			// that would escape the cache folder.
			string path = Path.Combine(GalleryDir(), imageId);
			if (isThumb) {
				if (isTemp) {
					path += "_thumb_temp.jpg";
				} else {
					path += "_thumb.jpg";
				}
			} else {
				if (isTemp) {
					path += "_temp.jpg";
				} else {
					path += ".jpg";
				}
			}
			if (!IsInsideGalleryDir(path)) {
				throw new ArgumentException("Invalid image identifier", "imageId");
			}
			return path;
		}
		
		/// <summary>
		/// Size of the thumb.
		/// </summary>
		private static Vector2? _thumbSize = null;
		public static Vector2 ThumbSize {
			get {
				if (_thumbSize == null) {
					float pic_size = 0;
					if (Device.IsTablet) {
						pic_size = 119F;
					} else {
						pic_size = 98F;
					}
					
					_thumbSize = new Vector2(pic_size, pic_size);
				}
				return (Vector2)_thumbSize;
			}
		}
		
		private static Vector2? _dummythumbSize = null;
		public static Vector2 DummyThumbSize {
			get {
				if (_dummythumbSize==null) {
                    switch (ScreenProportions) {
                        case 0:
                            _dummythumbSize = new Vector2(210, 158);
                            break;
                        case 1:
                            _dummythumbSize = new Vector2(142, 94);
                            break;
                        case 2:
                            _dummythumbSize = new Vector2(168, 94);
                            break;
                        default:
                            _dummythumbSize = Vector2.zero;
                            break;
                    }
				}
                return (Vector2)_dummythumbSize;
            }
        }

		/// <summary>
		/// Size of the gallery image.
		/// </summary>
		private static Vector2? imageSize = null;
		public static Vector2 ImageSize {
			get {
				if (imageSize == null) {
					// Stored as (longer, shorter) screen side and computed once, so it keeps the
					// first screen size seen.
					imageSize = new Vector2(Math.Max(Screen.width, Screen.height),
					                        Math.Min(Screen.width, Screen.height)
					                        );
				}
				return (Vector2)imageSize;
			}
		}

		/// <summary>
		/// Downloads the image if needed.
		/// Call Callback actions.
		/// </summary>
		/// <param name="imageId">Image identifier.</param>
		/// <param name="isThumb">Is thumb? (otherwise original image)</param>
		/// <param name="Complete">Delegate will be called when we complete work.</param>
		public void DownloadIfRequired(string imageId, bool isThumb, Action<string> complete)
		{
			// integer bug.
			string imageIdString = imageId.ToString();
			string imagePathFinal = imagePath(imageIdString, isThumb, false);
			string imagePathTemp = imagePath(imageIdString, isThumb, true);

			if (File.Exists(imagePathFinal)) {
				if (complete != null)
					complete(imageId);
				return;
			}

			// Computed after the cache check, so a cached file is returned even while its id is
			// missing from the current gallery.
			string url = imageUrl(imageId, isThumb);
			
			// if downloaded object then add new delegate.
			if ( downloadCompleteCallbacks.ContainsKey(imagePathTemp)) {
			  downloadCompleteCallbacks[imagePathTemp].PictureDownloaded += complete;
			} else {
                downloadCompleteCallbacks[imagePathTemp] = new PictureDownloadCallback();
                downloadCompleteCallbacks[imagePathTemp].PictureDownloaded += complete;
            }
			
			// if we already in queue then return.
			if (downloadingItems.Contains(imagePathTemp))
				return;
			
			// if we don't have file cached then download it and cache it.
			downloadingItems.Add(imagePathTemp);
			DownloadFile.EnqueueLoad(new Uri(url), imagePathTemp, 
				delegate(DownloadFile.DownloadStatus status)
				{
				    // when done
				    if (status == DownloadFile.DownloadStatus.Success) {
						// The download goes to a temp file and is moved only on success, so an
						// existing final file is always complete. A failed download fires nothing,
						// but its callbacks stay registered for the next attempt.
						File.Move(imagePathTemp, imagePathFinal);
						downloadCompleteCallbacks[imagePathTemp].FireEvent(imageId);
						
					}
					downloadingItems.Remove(imagePathTemp);
				});
        }

       
        public static int ScreenProportions {
            get{
                float max = Math.Max(Screen.width, Screen.height);
                float min = Math.Min(Screen.width, Screen.height);
                float ratio = max/min;
                double r43 = (double)4/3;
                double r15 = (double)3/2;
                double r169 = (double)16/9;
                // Boundaries are midpoints between common ratios: below about 1.417 gives 0
                // (4:3-like), below about 1.639 gives 1 (3:2-like), anything else gives 2 (16:9 or
                // wider).
                if (ratio<(r43+r15)/2)
                    return 0;
                if (ratio<(r15+r169)/2)
                    return 1;
                return 2;
            } 
        }
	}
}
