/*
 * Plays the train animation, an NPC event and a train sound each time the room's ElapsedTime,
 * counted in 30 s steps, falls into a lower step than the one last stored.
 */
using UnityEngine;

public class TrainLevel : Level
{
    public Animation trainAnima;


    float interval = 30f;
    int prewStep = 9;

    public override void Awake()
    {
        base.Awake();
        prewStep = (int)(Client.Instance.CurrentRoom.ElapsedTime / interval);
    }

    public override void Service()
    {
        base.Service();
        float elapsed = Client.Instance.CurrentRoom.ElapsedTime;
        int step = (int)(elapsed / interval);
        // For example, with stored step 3 (ElapsedTime 95), a time of 89 gives step 2; it fires
        // once, then 2 is stored.
        if (step < prewStep)
        {
            prewStep = step;
            trainAnima.Play("train_action");
            if (PhotonProxy.Instance.IsWork)
            {
                NpcManager.Instance.NpcEvent(new NpcEvent("level_train", Time.time, 7f));
            }
            EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("train"), 1f);
        }
    }
}
