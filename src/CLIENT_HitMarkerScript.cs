/*
 * Draws a four-piece hit marker. Start clones the first piece three times, each rotated a further
 * 90 degrees, and Update places one piece in each corner at distance currentPosition with alpha
 * currentOpacity. A hit pushes the pieces outward and makes them opaque, and FixedUpdate then
 * pulls them back in and fades them once they are close.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using UnityEngine.UI;

public class CLIENT_HitMarkerScript : MonoBehaviour
{
    public List<Transform> backwardsHitMarkerTransform = new List<Transform>();
    [SerializeField] private List<Image> _backwardsHitMarkerImage = new List<Image>();
    
    [ReadOnly]  public float currentOpacity;
    public float currentPosition = 2f;
    public float maximumPosition = 16f;
    
    public static CLIENT_HitMarkerScript Instance;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        _backwardsHitMarkerImage.Add(backwardsHitMarkerTransform[0].gameObject.GetComponent<Image>());
        for (int i = 0; i < 3; i++)
        {
            backwardsHitMarkerTransform.Add(Instantiate(backwardsHitMarkerTransform[0], transform).transform);
            _backwardsHitMarkerImage.Add(backwardsHitMarkerTransform[i + 1].gameObject.GetComponent<Image>());
            backwardsHitMarkerTransform[i + 1].transform.eulerAngles = new Vector3(0, 0, (-90) * (i + 1));
        }
    }

    void Update()
    {
        for (int i = 0; i < 4; i++)
        {
            // Signs by index are 0 (1,1), 1 (1,-1), 2 (-1,-1) and 3 (-1,1), which match the -90
            // degree rotation steps set in Start.
            Vector2 diagonalSign = new Vector2(i < 2 ? 1 : -1, i == 1 || i == 2 ? -1 : 1);
            backwardsHitMarkerTransform[i].localPosition = new Vector3(currentPosition * diagonalSign.x, currentPosition * diagonalSign.y);
            _backwardsHitMarkerImage[i].color = new Color(1f,1f,1f, currentOpacity);
        }

        if (Input.GetKeyDown("p"))
        {
            TriggerHitMarkerBasic();
        }
        
    }

    private void FixedUpdate()
    {
        currentPosition *= 0.95f;
        // For example, from 9 the position becomes 9*0.95-0.03 = 8.52, and the clamp keeps it
        // within 2..16.
        currentPosition = Mathf.Clamp(currentPosition - 0.03f, 2, maximumPosition);
        if (currentPosition < 4)
        {
            currentOpacity -= 0.025f;
        }
    }

    public void TriggerHitMarkerBasic()
    {
        // Moves the pieces halfway to the maximum, so from 2 they go to 9, and repeated hits
        // approach 16 without passing it.
        currentPosition += (maximumPosition - currentPosition)/2f;
        currentOpacity = 1f;
    }
}
