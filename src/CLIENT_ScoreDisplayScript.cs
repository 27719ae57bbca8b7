/*
 * A plain data holder that pairs an id with the text element showing its counter.
 */
using FishNet.Connection;
using FishNet.Object;
using TMPro;
using UnityEngine;

public class CLIENT_ScoreDisplayScript : MonoBehaviour
{
    public int id;
    public TextMeshProUGUI counterText;
}
