using UnityEngine;

namespace AudienceNetwork.Utility
{
    internal class AdUtilityBridge : IAdUtilityBridge
    {
        public static readonly IAdUtilityBridge Instance = createInstance();

        internal AdUtilityBridge() { }

        private static IAdUtilityBridge createInstance()
        {
            return
#if UNITY_ANDROID && !UNITY_EDITOR
                Application.platform != RuntimePlatform.OSXEditor
                    ? new AdUtilityBridgeAndroid() as IAdUtilityBridge :
#endif 
                    new AdUtilityBridge();
        }

        public virtual double deviceWidth()
        {
            return 2208d;
        }

        public virtual double deviceHeight()
        {
            return 1242d;
        }

        public virtual double width()
        {
            return 1104d;
        }

        public virtual double height()
        {
            return 621d;
        }

        public virtual double convert(double deviceSize)
        {
            return 2d;
        }

        public virtual void prepare() { }
    }
}
