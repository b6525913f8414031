namespace RenveRel._2
{
    public class BTone
    {
        public string BTone_ShowName { get; set; }

        /// <summary>
        /// The LED brightness list uses this constructor, for example "1 (low)". CBox_LEDBrightP
        /// has no DisplayMemberPath, so the drop-down shows ToString.
        /// </summary>
        public BTone(string _ShowName)
        {
            BTone_ShowName = _ShowName;
        }

        public override string ToString()
        {
            return BTone_ShowName;
        }

    }
}
