/*
 * Tints the attached mesh's material by team: no team given uses the local player's colour, a team
 * other than the local one or Team.none uses the red-team colour, and the local player's own team
 * uses blue.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class AirstrikePlayerIndicator : MonoBehaviour
{

    private MeshRenderer mesh;

    void Awake()
    {
        mesh = GetComponent<MeshRenderer>();
    }

    public void SetColor(Team? team = null)
    {
        if (!team.HasValue)
        {
            mesh.material.SetColor(Const.ID_Color, ColorManager.Instance.mine);
        }
        else
        {
            if (NetworkManager.team != team.Value || !team.HasValue || (team.Value == Team.none && team.HasValue == true))
            {
                mesh.material.SetColor(Const.ID_Color, ColorManager.Instance.redTeam);
            }
            else
            {
                mesh.material.SetColor(Const.ID_Color, ColorManager.Instance.blueTeam);
            }
        }
    }
}
