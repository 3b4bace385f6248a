/*
 * Holds bone, morph and IK curves filled by VmdLoader, keyed by name, and turns them into an
 * AnimationClip for a given transform tree. CreateAnimationClip walks the target's descendants
 * depth first and builds slash-separated paths relative to the target. It binds each curve set
 * whose key matches a transform's name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	public class VMDAnimation
	{
        internal string m_name;
        public string Name { get { return m_name; } }

        /// <summary>
        /// VmdLoader writes these internal dictionaries directly; keys are bone, morph and IK names
        /// as decoded from the file.
        /// </summary>
        internal Dictionary<string, BoneCurves> m_boneCurves = new Dictionary<string, BoneCurves>();
        internal Dictionary<string, AnimationCurve> m_morphCurves = new Dictionary<string, AnimationCurve>();
        internal Dictionary<string, AnimationCurve> m_ikCurves = new Dictionary<string, AnimationCurve>();

        public VMDAnimation(string name)
        {
            m_name = name;
        }

        public AnimationClip CreateAnimationClip(Transform target)
        {
            if (m_boneCurves == null || target == null)
                return null;

            AnimationClip clip = new AnimationClip() { name = m_name };
            AddCurves(clip, target, "");
            return clip;
        }


        /// <summary>
        /// Per-bone channels; AddCurves binds the position and the three Euler channels and skips
        /// any that are null.
        /// </summary>
        internal class BoneCurves
        {
            public AnimationCurve posX;
            public AnimationCurve posY;
            public AnimationCurve posZ;
            public AnimationCurve rotX;
            public AnimationCurve rotY;
            public AnimationCurve rotZ;
            public AnimationCurve rotW;
        }

        private void AddCurves(AnimationClip clip, Transform transform, string path)
        {
            foreach (Transform child in transform)
            {
                string childPath = path + child.name;
                // The full path equals "morphs" only for a direct child of the target, so only
                // that child's children receive morph curves.
                if (childPath == "morphs")
                {
                    // add morphs
                    childPath += "/";
                    foreach (Transform childChild in child)
                    {
                        if (m_morphCurves.TryGetValue(childChild.name, out AnimationCurve curve))
                        {
                            // Morph weight and IK state are carried as the local x position of a
                            // child transform named after the morph or IK entry.
                            clip.SetCurve(childPath + childChild.name, typeof(Transform), "localPosition.x", curve);
                        }
                    }
                    continue;
                }
                else if (childPath == "ikstate")
                {
                    // add ik angles
                    childPath += "/";
                    foreach (Transform childChild in child)
                    {
                        if (m_ikCurves.TryGetValue(childChild.name, out AnimationCurve curve))
                        {
                            clip.SetCurve(childPath + childChild.name, typeof(Transform), "localPosition.x", curve);
                        }
                    }
                    continue;
                }
                // Bone curves are looked up by transform name alone, so transforms with the same
                // name at different depths get the same curves.
                if (m_boneCurves.TryGetValue(child.name, out BoneCurves boneCurves))
				{
					if (boneCurves.posX != null)
						clip.SetCurve(childPath, typeof(Transform), "localPosition.x", boneCurves.posX);
                    if (boneCurves.posY != null)
                        clip.SetCurve(childPath, typeof(Transform), "localPosition.y", boneCurves.posY);
                    if (boneCurves.posZ != null)
                        clip.SetCurve(childPath, typeof(Transform), "localPosition.z", boneCurves.posZ);
                    if (boneCurves.rotX != null)
                        clip.SetCurve(childPath, typeof(Transform), "localEulerAngles.x", boneCurves.rotX);
                    if (boneCurves.rotY != null)
                        clip.SetCurve(childPath, typeof(Transform), "localEulerAngles.y", boneCurves.rotY);
                    if (boneCurves.rotZ != null)
                        clip.SetCurve(childPath, typeof(Transform), "localEulerAngles.z", boneCurves.rotZ);
                }
                // Recursion continues for each ordinary child; the morphs and ikstate subtrees
                // were left above with continue and are not searched for bones.
                AddCurves(clip, child, childPath + "/");
            }
        }
    }
}
