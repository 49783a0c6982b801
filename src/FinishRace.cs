/*
 * Shows the end-of-race results by typing them out one character at a time, with a click sound per
 * character, into four pairs of text meshes: distance or time, coins, best overall and best for
 * this vehicle. OnEnable clears every text, resets the typing state and plays cheering. Update
 * then waits between characters and calls TypeNextLetter, which treats LettersTyped as one running
 * index across all four strings in that order. Each second mesh of a pair always gets the same
 * text as the first.
 */
using UnityEngine;

public class FinishRace : MonoBehaviour
{
    public TextMesh DistanceText;
    public TextMesh DistanceText2;

    public TextMesh CoinsText;
    public TextMesh CoinsText2;

    public TextMesh BestText;
    public TextMesh BestText2;

    public TextMesh BestThisVehicleText;
    public TextMesh BestThisVehicleText2;

    /// <summary>
    /// Total characters revealed so far across all four strings combined, not per string.
    /// </summary>
    private int LettersTyped;
    private float LastTypedTime;
    private bool DoneTyping;

    // Use this for initialization
    void OnEnable()
    {
        DistanceText.text = string.Empty;
        DistanceText2.text = string.Empty;

        CoinsText.text = string.Empty;
        CoinsText2.text = string.Empty;

        BestText.text = string.Empty;
        BestText2.text = string.Empty;

        BestThisVehicleText.text = string.Empty;
        BestThisVehicleText2.text = string.Empty;

        LastTypedTime = Time.time;
        LettersTyped = 0;
        DoneTyping = false;

        Shared.Instance.PlayCheering();
    }

    // Update is called once per frame
    void Update()
    {
        if (DoneTyping)
            return;

        // The delay is re-drawn every frame, so the effective wait between characters varies
        // somewhere between 0.1 and 0.3 seconds.
        if (Time.time - LastTypedTime < Random.Range(0.1f, 0.3f))
            return;


        // A false result means every string is fully shown, so DoneTyping stops all further typing
        // until the object is re-enabled.
        if (false == TypeNextLetter())
        {
            DoneTyping = true;
            return;
        }

        LastTypedTime = Time.time;
        LettersTyped++;
        Shared.Instance.PlayClick();
    }

    bool TypeNextLetter()
    {
        // Each section subtracts its own length from this index to find the position in the next
        // string; for example, with "120m" (4) and "+5" (2), an index of 5 skips distance, becomes
        // 1, and shows "+5".
        int letters = LettersTyped;

        string Distance;
        if (Shared.TimedRace)
        {
            // A timed race that was not finished shows ":(" instead of a time.
            if (Shared.RaceFinished)
                Distance = Shared.RaceTime.ToString("n2");
            else
                Distance = ":(";
        }
        else
        {
            Distance = Shared.MetersThisRace.ToString("n0") + "m";
        }

        if (letters < Distance.Length)
        {
            DistanceText.text = Distance.Substring(0, letters + 1);
            DistanceText2.text = DistanceText.text;
            return true;
        }
        letters -= Distance.Length;

        string Coins = "+" + Shared.CoinsThisRace.ToString("n0");
        if (letters < Coins.Length)
        {
            CoinsText.text = Coins.Substring(0, letters + 1);
            CoinsText2.text = CoinsText.text;
            return true;
        }
        letters -= Coins.Length;

        string Best;
        if (Shared.TimedRace)
        {
            // A best time of 0 is treated as no best recorded yet.
            if (Shared.BestTime == 0)
                Best = ":(";
            else
                Best = Shared.BestTime.ToString("n2");
        }
        else
        {
            Best = Shared.BestMeters.ToString("n0") + "m";
        }

        if (letters < Best.Length)
        {
            BestText.text = Best.Substring(0, letters + 1);
            BestText2.text = BestText.text;
            return true;
        }
        letters -= Best.Length;

        string BestThisVehicle;
        if (Shared.TimedRace)
        {
            if (Shared.BestTimeThisVehicle == 0)
                BestThisVehicle = ":(";
            else
                BestThisVehicle = Shared.BestTimeThisVehicle.ToString("n2");
        }
        else
        {
            BestThisVehicle = Shared.BestMetersThisVehicle.ToString("n0") + "m";
        }

        if (letters < BestThisVehicle.Length)
        {
            BestThisVehicleText.text = BestThisVehicle.Substring(0, letters + 1);
            BestThisVehicleText2.text = BestThisVehicleText.text;
            return true;
        }
        letters -= BestThisVehicle.Length;

        // The index is past the end of all four strings.
        return false;
    }
}
