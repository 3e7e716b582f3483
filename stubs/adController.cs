// Stand-in for the ad service that the game links to, not that service: a rewarded video is always
// ready, so that the revive offer can be tried, and showing an ad only prints a line.
using UnityEngine;

public class adController : MonoBehaviour
{
    public static adController current;

    void Awake()
    {
        current = this;
    }

    public bool isIncentivizedAvailable()
    {
        return true;
    }

    public void showAd()
    {
        Debug.Log("ad shown");
    }
}
