/*
 * Shows the backing sprite for one board cell. Init caches the child sprite once and applies the
 * cell, after which UpdateCell can swap cells. Front cells draw at depth 5 and others at -1, and
 * an empty sprite name hides the backing. Clear resets the tile to the model's cell with id "0"
 * and hides it.
 */
using System;
using UnityEngine;

[Serializable]
public class TileBacking : MonoBehaviour {
	protected int m_col;
	protected int m_row;
	protected M3CellData m_kCell;
	protected UISprite m_sprite;
	
	public virtual void GetSprite() {
		m_sprite = gameObject.GetComponentInChildren<UISprite>();
	}
	
	public virtual void Init(int col, int row, M3CellData kCell) {
		m_col = col;
		m_row = row;
		if (m_sprite == null) GetSprite();
		UpdateCell(kCell);
	}
	
	public virtual void Clear() {
		m_kCell = M3Model.instance.GetCell("0");
		// m_sprite can still be null if Init never ran, hence the check.
		if (m_sprite) m_sprite.enabled = false;
	}
	
	public virtual string GetCellType() {
		return m_kCell.sId;
	}
	
	public virtual void UpdateCell(M3CellData kCell) {
		m_kCell = kCell;
		// m_sprite is used unchecked, so Init or GetSprite must run first.
		if (m_kCell.sSprite == string.Empty) m_sprite.enabled = false;
		else {
			m_sprite.enabled = true;
			m_sprite.spriteName = m_kCell.sSprite;
			if (m_kCell.bFront) m_sprite.depth = 5;
			else m_sprite.depth = -1;
			var sId = m_kCell.sId;
			switch (sId) {
			case "armor":
				Mgr<SoundMgr>.inst.PlayFx("ArmoredGemAppearing");
				break;
			}
		}
	}
	
	public virtual void DestroyCell() {
		UnityEngine.Object.Destroy(gameObject);
	}
	
	public virtual bool IsEmpty() {
		return m_kCell.bEmpty;
	}
	
	public virtual bool IsStationary() {
		// A front cell counts as stationary.
		return m_kCell.bFront;
	}
}
