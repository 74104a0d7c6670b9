/*
 * Counts enemy deaths into a score kept in PlayerPrefs under one key, so it lasts between
 * sessions, and shows it in a TextMeshPro label. Start shows the stored value, which is zero when
 * none exists, and each death reads the stored value, adds one and writes it to both places.
 */
using TMPro;
using UnityEngine;

namespace DallaVo.Catapult.Views
{
public class ScoreText : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] private int score;
    
    private void OnEnable()
    {
        EnemyController.OnEnemyDeath += HandleEnemyDeath;
    }

    private void HandleEnemyDeath(EnemyController enemy)
    {
        AddToScore(1);
    }

    private void OnDisable()
    {
        EnemyController.OnEnemyDeath -= HandleEnemyDeath;
    }
    
    private void Start()
    {
        SetScore(GetScoreData());
    }

    private void AddToScore(int i)
    {
        SetScore(GetScoreData() + 1);
    }

    private void SetScore(int s)
    {
        score = s;
        SetScoreData(s);
        text.text = s.ToString();
    }

    private void SetScoreData(int data)
    {
        PlayerPrefs.SetInt("PlayerScore", data);
    }

    private int GetScoreData()
    {
        return PlayerPrefs.GetInt("PlayerScore");
    }
}
}
