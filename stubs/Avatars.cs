// Stand-in for Xbox avatars (Microsoft.Xna.Framework.GamerServices), which MonoGame lacks.
// AvatarRenderer is the renderer stand-in: it draws nothing. An AvatarAnimation plays a preset
// for a set length with every bone at rest.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male,
    }

    public enum AvatarAnimationPreset
    {
        Stand0, Stand1, Stand2, Stand3, Stand4, Stand5, Stand6, Stand7,
        Celebrate, Clap,
        FemaleAngry, FemaleConfused, FemaleCry, FemaleShocked,
        MaleAngry, MaleConfused, MaleCry, MaleIdleLookAround, MaleLaugh, MaleSurprised,
    }

    public struct AvatarExpression
    {
    }

    public class AvatarDescription
    {
        static readonly Random random = new Random();

        public AvatarBodyType BodyType { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            // Only the body type is random here, half female and half male, whereas XNA's
            // CreateRandom returns a whole random avatar.
            return new AvatarDescription { BodyType = (AvatarBodyType)random.Next(2) };
        }
    }

    public class AvatarRenderer
    {
        public const int BoneCount = 71;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        /// <summary>
        /// Reports loaded at once; XNA's renderer gives false until the avatar has loaded.
        /// </summary>
        public bool IsLoaded { get { return true; } }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }
    }

    public class AvatarAnimation
    {
        static readonly ReadOnlyCollection<Matrix> restPose = new ReadOnlyCollection<Matrix>(Array.ConvertAll(new Matrix[AvatarRenderer.BoneCount], m => Matrix.Identity));

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            Length = TimeSpan.FromSeconds(preset <= AvatarAnimationPreset.Stand7 ? 4 : 2);
        }

        public TimeSpan Length { get; private set; }
        public TimeSpan CurrentPosition { get; set; }
        public ReadOnlyCollection<Matrix> BoneTransforms { get { return restPose; } }
        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            CurrentPosition += elapsedAnimationTime;
            if (CurrentPosition > Length)
                CurrentPosition = loop ? TimeSpan.FromTicks(CurrentPosition.Ticks % Length.Ticks) : Length;
        }
    }
}
