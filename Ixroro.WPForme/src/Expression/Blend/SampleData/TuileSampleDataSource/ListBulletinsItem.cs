namespace Expression.Blend.SampleData.TuileSampleDataSource
{
    /// <summary>
    /// Sample item of the bulletin list shown by the designer.
    /// </summary>
    public class ListBulletinsItem
    {
        public string Name { get; set; }
    }
}
