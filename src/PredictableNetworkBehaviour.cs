using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;
public class PredictableNetworkBehaviour : NetworkBehaviour
{
    public bool isReconciling; //lets the projectile know if it is reconciling or not, making it hit cause damage if it is not reconciling

    public static List<PredictableNetworkBehaviour> PredictableNetworkBehaviours = new();

    public virtual void PredictionStep()
    {
        
    }

    public virtual void Reconcile()
    {
        isReconciling = false;
    }

    public virtual void CapturePosition()
    {

    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {

    }

    protected void OnDestroy()
    {
        PredictableNetworkBehaviours.Remove(this);
    }
}
