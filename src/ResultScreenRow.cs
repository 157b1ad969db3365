/*
 * Holds one tally row's type and its raw-count and XP texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultScreenRow : MonoBehaviour
{
	[Header("ResultScreen - Row")]
    public ResultRowType type;
    public Text resultRaw;
    public Text resultXp;
}
