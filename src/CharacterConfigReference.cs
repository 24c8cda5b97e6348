using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.TeamSelection
{
    [CreateAssetMenu(fileName = "CharacterConfigReference", menuName = "MetalSlug/Team Selection/CharacterConfigReference")]
    internal class CharacterConfigReference : Reference<CharacterConfig>
    {
        public override void SetObject(CharacterConfig obj)
        {
            base.SetObject(obj);
        }

        /// <summary>
        /// Use to tell manually to callbacks (can cause duplicate callback if not used carefully). 
        /// Provided to avoid confusion by Reference callback not being called by using SetObject to the same object previously used.
        /// </summary>
        public void CallUpdateCallback()
        {
            InvokeOnChanged();
        }
    }
}
