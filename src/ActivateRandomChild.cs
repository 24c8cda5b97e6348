/*
 * On Awake, picks one child of this transform at random and leaves only that child active,
 * deactivating every other child.
 */
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    public class ActivateRandomChild : MonoBehaviour
    {
        private void Awake()
        {
            Randomize();
        }

        private void Randomize() 
        {
            // Integer Random.Range excludes the upper bound, so with 3 children random is 0, 1 or
            // 2.
            int random = Random.Range(0, transform.childCount);
            for (int i = 0, c = transform.childCount; i < c; i++) 
            {
                transform.GetChild(i).SafeSetGameobjectActive(i == random);
            }
        }
    }
}
