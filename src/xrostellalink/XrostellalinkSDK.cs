/*
 * Keeps one persistent XrostellalinkSDK component that owns a static XrostellalinkVR1 device.
 * Instance finds or creates the component. Awake keeps the first copy, opens the device and
 * destroys any duplicates, and quitting closes and clears the device.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace xrostellalink
{
    public class XrostellalinkSDK : MonoBehaviour
    {
        private static XrostellalinkSDK instance;

        /// <summary>
        /// シングルトンとしてインスタンスへアクセスできるようにする
        /// </summary>
        public static XrostellalinkSDK Instance
        {
            get
            {
                if (instance == null)
                {
                    SetupInstance();
                }

                return instance;
            }
        }

        static XrostellalinkVR1 device;

        public XrostellalinkVR1 GetDevice()
        {
            return device;
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);

                // device is static, so it outlives any one component and is created only when
                // null.
                if(device == null)
                {
                    device = new XrostellalinkVR1();
                }

                device.Open();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnApplicationQuit()
        {
            device.Close();
            device = null;
        }

        /// <summary>
        /// XrostellalinkSDKオブジェクトを作って、シングルトンにつなげる.　すでにシーン上にある場合はそれを使用する
        /// </summary>
        private static void SetupInstance()
        {
            instance = FindObjectOfType<XrostellalinkSDK>();

            if (instance == null)
            {
                var go = new GameObject("XrostellalinkSDK");
                // AddComponent runs Awake at once, and that Awake also assigns instance and opens
                // the device.
                instance = go.AddComponent<XrostellalinkSDK>();
                DontDestroyOnLoad(go);
            }
        }
    }
}
