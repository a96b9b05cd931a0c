// Stand-in for the AvatarAnimationBlendingSample's AvatarBlendedAnimation (sample code that is not here):
// plays one avatar animation at a time, blending the bones from the last one over a short time.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarAnimationBlendingSample
{
    public class AvatarBlendedAnimation
    {
        static readonly TimeSpan blendLength = TimeSpan.FromSeconds(0.25);

        AvatarAnimation currentAnimation;
        AvatarAnimation lastAnimation;
        TimeSpan blendTime = blendLength;
        readonly Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];

        public AvatarBlendedAnimation(AvatarAnimation animation)
        {
            currentAnimation = animation;
            animation.BoneTransforms.CopyTo(bones, 0);
        }

        public bool FinishedAnimation
        {
            get { return currentAnimation.CurrentPosition >= currentAnimation.Length; }
        }

        public IList<Matrix> BoneTransforms
        {
            get { return bones; }
        }

        public AvatarExpression Expression
        {
            get { return currentAnimation.Expression; }
        }

        public void Play(AvatarAnimation animation)
        {
            lastAnimation = currentAnimation;
            currentAnimation = animation;
            blendTime = TimeSpan.Zero;
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            currentAnimation.Update(elapsedAnimationTime, loop);
            blendTime += elapsedAnimationTime;
            float amount = Math.Min(1f, (float)(blendTime.TotalSeconds / blendLength.TotalSeconds));
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = lastAnimation == null ? currentAnimation.BoneTransforms[i]
                    : Matrix.Lerp(lastAnimation.BoneTransforms[i], currentAnimation.BoneTransforms[i], amount);
            }
        }
    }
}
