/*
 * Keeps this object alive across scene loads, publishes it as Instance with its sibling API
 * components, then loads build scene 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class APIHandler : MonoBehaviour
{
    public static APIHandler Instance;

    public DatabaseAPI databaseAPI;
    public AuthAPI authAPI;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        Instance = this;

        databaseAPI = GetComponent<DatabaseAPI>();
        authAPI = GetComponent<AuthAPI>();

        SceneManager.LoadScene(1);
    }
}
