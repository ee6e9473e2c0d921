// Stand-in for Ketos Games' Scene Transition (KetosGames.SceneTransition.SceneLoader): a lasting loader object that
// loads the asked scene through the engine's SceneManager.LoadSceneAsync and reports IsLoading until it is in. It draws
// no fade and shows no loading scene between the two (LoadingSceneName is kept for the callers that compare with it);
// IsWaitingBeforeFadingIn is kept for the fade-in it would hold back.

namespace KetosGames.SceneTransition
{
    using System.Collections;

    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class SceneLoader : MonoBehaviour
    {
        private static SceneLoader mInstance;

        public string LoadingSceneName = "Loading";
        public bool IsWaitingBeforeFadingIn;

        public bool IsLoading { get; private set; }

        public static SceneLoader Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new GameObject("SceneLoader").AddComponent<SceneLoader>();
                }

                return mInstance;
            }
        }

        public static void LoadScene(string sceneName)
        {
            SceneLoader loader = Instance;
            loader.IsLoading = true;
            loader.StartCoroutine(loader.Load(sceneName));
        }

        private void Awake()
        {
            mInstance = this;
            DontDestroyOnLoad(gameObject);
        }

        private IEnumerator Load(string sceneName)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);

            while (!operation.isDone)
            {
                yield return null;
            }

            IsLoading = false;
        }
    }
}
