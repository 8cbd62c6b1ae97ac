/*
 * Declares the calls a panel animation part must provide: an opened-state query, a status change,
 * and setting or reading its duration.
 */
using UnityEngine;

namespace UITween
{

    /// <summary>
    /// UIPanel动画组件代理接口。
    /// </summary>
    public interface IAniamtionPartProxy
    {
        bool IsObjectOpened();
        void ChangeStatus();
        void SetAniamtioDuration(float duration);
        float GetAnimationDuration();
    }

}
