// Small working replacement for the Jötunn library, not the real thing: piece configs, custom pieces
// and the piece manager that registers them.
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public RequirementConfig[] Requirements { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        /// <summary>
        /// Writes the config's name and description onto the prefab's Piece.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab ? piecePrefab.GetComponent<Piece>() : null;
            // Only the name and description reach the Piece in this stub; Jötunn's config also
            // turns the requirements into the Piece's m_resources.
            if (Piece) { Piece.m_name = pieceConfig.Name; Piece.m_description = pieceConfig.Description; }
            PieceTable = pieceConfig.PieceTable; Category = pieceConfig.Category; Requirements = pieceConfig.Requirements;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }
        public string Category { get; }
        public RequirementConfig[] Requirements { get; }
    }
}

namespace Jotunn.Managers
{
    public class PieceManager
    {
        private readonly Dictionary<string, CustomPiece> pieces = new Dictionary<string, CustomPiece>();
        public static PieceManager Instance { get; } = new PieceManager();
        public CustomPiece GetPiece(string pieceName) { CustomPiece piece; return pieces.TryGetValue(pieceName, out piece) ? piece : null; }
        public void RemovePiece(string pieceName) { pieces.Remove(pieceName); }

        /// <summary>
        /// Refuses a piece without a prefab or Piece, or one whose name is already added.
        /// </summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (!customPiece.PiecePrefab || !customPiece.Piece || pieces.ContainsKey(customPiece.PiecePrefab.name))
            {
                Debug.LogError("[Jotunn] Piece refused: no prefab or Piece, or its name is already added.");
                return false;
            }
            pieces.Add(customPiece.PiecePrefab.name, customPiece);
            return true;
        }
    }
}
