// Stand-in for the AR camera's image tracking (a device: the camera and the AR asset that finds an image target in
// its picture). What the camera sees is the image file given with the Player's `camera PATH` command
// (UnityEngine.Camera.seenImage); the target is found when that file has the target image's bytes. Nothing is drawn
// or decoded. It looks while its object (the AR camera) is active.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ImageTracking
{
    public class ImageTracker : MonoBehaviour
    {
        Texture2D target;
        Action found;
        string seen;

        /// <summary>Looks for the image; onFound runs once, when the camera sees it.</summary>
        public void track(Texture2D image, Action onFound)
        {
            target = image;
            found = onFound;
            seen = null;
        }

        void Update()
        {
            if (target == null || found == null || Camera.seenImage == seen) return;
            seen = Camera.seenImage;
            if (seen == null || !File.Exists(seen) || !File.ReadAllBytes(seen).SequenceEqual(target.data ?? new byte[0])) return;
            var onFound = found;
            found = null;
            onFound();
        }
    }
}
