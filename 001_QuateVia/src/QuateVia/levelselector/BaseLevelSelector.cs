using UnityEngine;

namespace QuateVia.levelselector
{
    public abstract class BaseLevelSelector : MonoBehaviour
    {
        protected virtual void Start()
        {
        }

        protected internal virtual bool AllowLevelsCheat()
        {
            return true;
        }

        protected internal virtual void ProcessLevelCheat()
        {
        }

        public virtual bool ExitModule()
        {
            return true;
        }

        public virtual bool OnAvatarScale(ref Vector3 scaleMul, QuateVia.avatar.items.AvatarBodyPart bodyPart)
        {
            return false;
        }

        public virtual void OnAvatarScaleFinished()
        {
        }

        internal virtual void RecreateNextPlayLevels(bool forceRecreate = false)
        {
        }

        protected void HandleLevelQueue()
        {
        }
    }

    public interface ILevelSelectorInput
    {
    }
}
