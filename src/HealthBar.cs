/*
 * Draws the player's health as one progress-bar segment per point of max health;
 * UpdateHealthDisplay builds the segments and Update empties them as health falls. A static
 * instance is registered in OnEnable, and enabling a second one throws. After a build only drops
 * are tracked, so a rise in health or max health shows only after UpdateHealthDisplay runs again.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    static HealthBar _instance;

    public MMProgressBar healthBarPrefab;
    public Image invincibleIndicator;
    public Transform segmentContainer;

    List<MMProgressBar> _healthBars;
    int _currentHealth;
    Damageable _playerHealth;
    bool _pulseLastBar;

    public static HealthBar Get()
    {
        return _instance;
    }

    private void OnEnable()
    {
        if (_instance != null)
        {
            throw new Exception("more than one health bar instance initialized");
        }
        _instance = this;
    }

    private void OnDisable()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    protected void Start()
    {
        UpdateHealthDisplay();
    }

    void Update()
    {
        // Until a player with health is found, the segments are rebuilt every frame.
        if (_playerHealth == null)
        {
            UpdateHealthDisplay();
            return;
        }

        if (_pulseLastBar)
        {
            // Bumps the last segment, one frame after the rebuild.
            var lastIndex = _healthBars.Count - 1;
            _healthBars[lastIndex].Bump();
            _pulseLastBar = false;
        }

        if (_playerHealth.currentHealth < _currentHealth)
        {
            _currentHealth = _playerHealth.currentHealth;
            // Every segment from the new health value up is emptied, so a loss of several points
            // in one frame empties them all; dropping from 3 to 2 empties segment 2 and bumps
            // segment 1.
            for (int i = _currentHealth; i < _healthBars.Count; i++)
            {
                _healthBars[i].UpdateBar01(0);
            }

            // At zero health no segment is left to bump.
            if (_currentHealth > 0)
            {
                _healthBars[_currentHealth - 1].Bump();
            }
        }
    }

    public void UpdateHealthDisplay()
    {
        // Old segments are destroyed first; if no player exists, the container is left without new
        // segments.
        foreach (Transform child in segmentContainer)
        {
            GameObject.Destroy(child.gameObject);
        }

        if (!Player.TryGet(out var player))
        {
            return;
        }

        _healthBars = new List<MMProgressBar>();

        _playerHealth = player.GetComponent<Damageable>();
        _currentHealth = _playerHealth.currentHealth;
        // The invincibility icon is set only at build time.
        invincibleIndicator.gameObject.SetActive(_playerHealth.invincible);

        for (int i = 0; i < _playerHealth.maxHealth; i++)
        {
            var bar = Instantiate(healthBarPrefab, segmentContainer);
            bar.Bump();
            // Segments for health already lost start empty.
            if (i >= _currentHealth)
            {
                bar.UpdateBar01(0);
            }
            _healthBars.Add(bar);
        }

        for (int i = 0; i < _playerHealth.maxHealth; i++)
        {
            // Segments are spaced 40 units apart along x, so segment 3 sits 120 units to the right
            // of its prefab position.
            _healthBars[i].transform.localPosition += new Vector3(i * 40, 0, 0);
        }

        _pulseLastBar = true;
    }
}
