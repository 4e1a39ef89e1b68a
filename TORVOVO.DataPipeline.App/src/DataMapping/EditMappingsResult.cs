namespace TORVOVO.DataPipeline.App.DataMapping
{
	using SolriVia.DataMapping;

	/// <summary>
	///     A container to give callers from this assembly access to the Overrides of an edited FieldMap
	/// </summary>
	public class EditMappingsResult
	{
		/// <summary>
		/// The edited map together with the template overrides that go with it.
		/// </summary>
		public FieldMap Map { get; set; }

		public TemplateOverrideFieldMaps TemplateOverrideFieldMaps { get; set; }

	}
}
