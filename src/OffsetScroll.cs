using Gameplay.Player;
using UnityEngine;

/// <summary>
/// Scrolls the background texture only while the rider is alive in a run.
/// </summary>
public class OffsetScroll : MonoBehaviour
{
    public Material bg0;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (PlayerController.instance._isGameStarted && PlayerController.instance._isAlive)
        {
            // Changes the shared material asset, so the offset persists across runs and every user
            // of bg0 scrolls too.
            bg0.mainTextureOffset += new Vector2(0.02f * Time.deltaTime, 0f);
        }
    }
}
