/*
 * Holds four sizing values for a sub-wizard of type LM110Block, copies them field by field in
 * Clone and writes and reads them in one fixed order with the UDF binary writer and reader.
 */
namespace PrintEngine.UDF.Version1
{
	using System;

	[Serializable]
	public class LabelInfo110Block : SubWizardInfo, ICloneable, IUdfSerializable
	{
		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public override SubWizardInfo Clone()
		{
			// Only these four values are copied here; state held by SubWizardInfo is not set by
			// this method.
			LabelInfo110Block clone = new LabelInfo110Block();
			clone.WirePairQty = this.WirePairQty;
			clone.BlockQty = this.BlockQty;
			clone.BlockWidth = this.BlockWidth;
			clone.BlockHeight = this.BlockHeight;
			return clone;
		}

		#endregion

		#region IUdfSerializable Members

		public override void Deserialize(
			UdfBinaryReader reader,
			UdfSerializationContext context)
		{
			// The read order is pair count, block count, width, height and must match Serialize.
			context.Stack(this);
			this.WirePairQty = reader.ReadInt32();
			this.BlockQty = reader.ReadInt32();
			this.BlockWidth = reader.ReadDouble();
			this.BlockHeight = reader.ReadDouble();
		}

		public override void Serialize(
			UdfBinaryWriter writer,
			UdfSerializationContext context)
		{
			context.Stack(this);
			// Deserialize reads the values back in this order, so a change here alone would
			// misread every later value.
			writer.Write(this.WirePairQty);
			writer.Write(this.BlockQty);
			writer.Write(this.BlockWidth);
			writer.Write(this.BlockHeight);
		}

		#endregion

		/// <summary>
		/// This overload writes the same four values without registering the block with the
		/// context.
		/// </summary>
		public void Serialize(
			UdfBinaryWriter writer,
			UdfStoreSerializationContext fileContext)
		{
			// Same order and types as the other Serialize, so both produce the same layout.
			writer.Write(this.WirePairQty);
			writer.Write(this.BlockQty);
			writer.Write(this.BlockWidth);
			writer.Write(this.BlockHeight);
		}

		public override SubWizardType SubWizardType
		{
			// A fixed value, not stored, so it is neither cloned nor serialized.
			get { return SubWizardType.LM110Block; }
		}

		public int WirePairQty
		{
			get; set;
		}

		public int BlockQty
		{
			get; set;
		}

		public double BlockWidth
		{
			get; set;
		}

		public double BlockHeight
		{
			get; set;
		}
	}
}
