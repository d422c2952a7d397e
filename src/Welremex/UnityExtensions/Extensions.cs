namespace Welremex.UnityExtensions
{
    using UnityEngine;

    public static class Extensions
    {
        /// <summary>
        /// Sets the layer of all children (recursively) and itself to <paramref name="layer"/>.
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="layer"></param>
        public static void SetLayerRecursive(this GameObject gameObject, int layer)
        {
            Transform t = gameObject.transform;
            if (t.childCount > 0)
            {
                for (int i = 0; i < t.childCount; i++)
                {
                    t.GetChild(i).gameObject.SetLayerRecursive(layer);
                }
            }
            gameObject.layer = layer;
        }

        /// <summary>
        /// Find first <see cref="Transform"/> recursivly with name <paramref name="name"/>
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform FindRecursive(this Transform transform, string name)
        {
            Transform result = null;
            FindRecursiveCase(transform, name, ref result);
            return result;
        }

        /// <summary>
        /// Depth-first search: a node is checked before its children, and each child's subtree is
        /// searched fully before the next. result stays null if nothing matches.
        /// </summary>
        private static bool FindRecursiveCase(Transform transform, string name, ref Transform result)
        {
            // string.Compare is case-sensitive but culture-sensitive, not ordinal.
            if (string.Compare(transform.name, name) == 0)
            {
                result = transform;
                return true;
            }
            if (transform.childCount > 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (FindRecursiveCase(transform.GetChild(i), name, ref result))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
