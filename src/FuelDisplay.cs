/*
 * Fuel gauge driven purely by time since the last refuel: it scales and shifts the bar, sets
 * Shared.OutOfFuel, blinks the fuel pump icon when low, mutes the engine when empty and shows the
 * finish screen 1.75 seconds after fuel runs out.
 */
using UnityEngine;

public class FuelDisplay : MonoBehaviour
{
    bool FadeOut = true;

    // Update is called once per frame
    void Update()
    {
        float TimeSinceLastFuel = Time.time - Shared.LastFuelTime;

        // For example, TimePerFuel 20 and 15 seconds since fuel gives (5 / 20) * 100 = 25.
        float Percentage = ((Shared.TimePerFuel - TimeSinceLastFuel) / Shared.TimePerFuel) * 100f;
        if (Percentage < 0)
            Percentage = 0;

        Vector3 localscale = transform.localScale;
        localscale.x = Percentage;
        transform.localScale = localscale;

        localscale = transform.localPosition;
        // The x offset runs from 0 at full fuel to -1 when empty.
        localscale.x = (Percentage / 100f) - 1;
        transform.localPosition = localscale;

        Shared.OutOfFuel = Percentage == 0;

        float Alpha = Shared.Instance.FuelPump.color.a;
        float TargetAlpha;
        // Below 25% the alpha bounces between 0.1 and 1 because FadeOut flips each time the target
        // is reached; once empty it stays at 0.1.
        if (Percentage < 25 && (FadeOut || Shared.OutOfFuel))
            TargetAlpha = 0.1f;
        else
            TargetAlpha = 1f;

        Alpha = Mathf.MoveTowards(Alpha, TargetAlpha, Time.deltaTime * 2f);
        if (Alpha == TargetAlpha)
            FadeOut = !FadeOut;

        Shared.Instance.FuelPump.color = new Color(1f, 1f, 1f, Alpha);

        if (Shared.OutOfFuel)
            Shared.Instance.Engine.mute = true;

        if (TimeSinceLastFuel > Shared.TimePerFuel + 1.75f)
        {
            Shared.Instance.FinishRace.SetActive(true);
        }
    }
}
