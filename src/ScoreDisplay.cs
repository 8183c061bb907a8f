/*
 * Renders numeric text in two ways. SetText builds one combined mesh from per-symbol meshes and
 * assigns it to every mesh filter, while SetTimerText formats racer count, seconds and laps for
 * the timer TextMeshes. Both skip work when the text is unchanged, and Update refreshes the timer
 * only in the Play state.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreDisplay : MonoBehaviour
{
    public MeshFilter[] meshFilters;

    public Mesh[] symbolMeshes;

    public Mesh defaultMesh;

    public GameObject title;

    public GameObject titleCar;
    public GameObject titleTimer;
    public TextMesh[] titleTimerTexts;

    List<int> symbolIndices;

    /// <summary>
    /// A first call with any other text passes the equality check and builds a mesh.
    /// </summary>
    string previousText = "previous text";
    public float spacing = 0.1f;
    public float spaceWidth = 1;

    public Mesh outputMesh;

    public void SetText(string text)
    {
        if (text == previousText)
        {
            return;
        }
        previousText = text;

        symbolIndices = new List<int>();


        // Digits map to meshes 0 to 9, '/' to 10, '$' to 11 and a space to -1; any other character
        // is dropped.
        for (int i = 0; i < text.Length; ++i)
        {
            if (text[i] >= '0' && text[i] <= '9')
            {
                symbolIndices.Add(text[i] - '0');
            }
            else if (text[i] == '/')
            {
                symbolIndices.Add(10);
            }
            else if (text[i] == '$')
            {
                symbolIndices.Add(11);
            }
            else if (text[i] == ' ')
            {
                symbolIndices.Add(-1);
            }
        }


        Vector3 cursorStart = Vector3.zero;
        // The half-widths plus half-spacings of all but the last symbol, plus the first symbol's
        // half-width, give the first symbol's x. Two digits of extent 0.5 with spacing 0.1 give
        // 0.55 + 0.5 = 1.05.
        for (int i = 0; i < symbolIndices.Count-1; ++i)
        {
            if (symbolIndices[i] >= 0)
            {
                cursorStart.x += symbolMeshes[symbolIndices[i]].bounds.extents.x + spacing / 2;
            }
            else
            {
                cursorStart.x += spaceWidth / 2 + spacing / 2;
            }
        }
        // Text with no recognised symbols combines nothing and gives an empty mesh; a leading space
        // adds half its width.
        if (symbolIndices.Count > 0)
        {
            cursorStart.x += symbolIndices[0] >= 0 ? symbolMeshes[symbolIndices[0]].bounds.extents.x : spaceWidth / 2;
        }

        // Each following symbol moves toward negative x by the previous one's full width plus
        // spacing; in the example, the second digit lands at 1.05 - 1.1 = -0.05.
        Vector3 cursorShift = Vector3.zero;
        CombineInstance[] combinedSymbolMeshes = new CombineInstance[symbolIndices.Count];

        for (int i = 0; i < combinedSymbolMeshes.Length; ++i)
        {
            int symbolIndex = symbolIndices[i];
            if (symbolIndex < 0)
            {
                combinedSymbolMeshes[i].mesh = null;

                combinedSymbolMeshes[i].transform = Matrix4x4.TRS(cursorStart - cursorShift, Quaternion.identity, Vector3.one);
                cursorShift += Vector3.right * (spaceWidth + spacing);
            }
            else
            {
                combinedSymbolMeshes[i].mesh = symbolMeshes[symbolIndex];

                // Symbols 1, '/' and '$' keep their own orientation; every other symbol is turned
                // 90 degrees about x.
                bool isLCD = symbolIndex == 1 || symbolIndex == 10 || symbolIndex == 11;
                Quaternion rotation = isLCD ? Quaternion.identity : Quaternion.Euler(90, 0, 0);
                combinedSymbolMeshes[i].transform = Matrix4x4.TRS(cursorStart - cursorShift, rotation, Vector3.one);
                cursorShift += Vector3.right * (combinedSymbolMeshes[i].mesh.bounds.extents.x * 2 + spacing);
            }
        }
        // The previous combined mesh is destroyed before being replaced, so rebuilding the text
        // leaves no old meshes behind.
        Destroy(outputMesh);
        outputMesh = new Mesh();
        outputMesh.CombineMeshes(combinedSymbolMeshes);

        for (int i = 0; i < meshFilters.Length; ++i)
        {
            if (meshFilters[i])
            {
                meshFilters[i].mesh = outputMesh;
            }
        }
    }



    string oldString = string.Empty;

    public bool SetTimerText(bool init = false)
    {
        if (init)
        {
            return UpdateTimerLabels("00 000 00");
        }
        Game game = Game.instance;

        // Laps count from the ceiled progress stored at the first pickup and read 0 before it
        // unless the game is over. Example: progress 3.4 with 1 stored gives 2 laps.
        float courseProgress = (game.gameOver || game.tookFirstPickup) ? game.car.courseProgress - game.car.ceiledProgressBeforeFirstPickup : 0;
        int lapCount = Mathf.FloorToInt(Mathf.Max(0, courseProgress));
        int seconds = Mathf.Max(0, Mathf.CeilToInt(game.gameTime));
        int racerCount = (game.ghosts.Count);

            // Yields "RR SSS LL", which grows wider wherever a digit 1 adds its space.
            string str = Int2LCD(racerCount, 2) + " " + Int2LCD(seconds, 3) + " " + Int2LCD(lapCount, 2);

            return UpdateTimerLabels(str);
    }
    bool UpdateTimerLabels(string newString)
    {
        if (newString != oldString)
        {
            oldString = newString;

            for (int i = 0; i < titleTimerTexts.Length; ++i)
            {
                titleTimerTexts[i].text = newString;
            }
            // Returns true only when the string changed and the labels were rewritten.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds digits from the right, then pads with '0' up to size digits; longer numbers are not
    /// cut. Int2LCD(12, 3) gives " 12" and then "0 12", and 0 gives "00".
    /// </summary>
    string Int2LCD(int n, int size = 2)
    {
        string str = string.Empty;

        int count = 0;
        while (n != 0)
        {
            str = LCDDigitToString(n % 10) + str;
            n /= 10;
            ++count;
        }

        for (; count < size; ++count)
        {
            str = 0 + str;
        }

        return str;
    }
    string LCDDigitToString(int digit)
    {
        // A digit 1 gets a leading space.
        return ((digit == 1 ? " " : string.Empty) + digit);
    }

    public void Update()
    {
        if (GameState.GetCurrentState() != GameStates.Play)
        {
            return;
        }

        SetTimerText();
    }

}
