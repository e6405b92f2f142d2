/*
 * Wraps a BatchItem for the editor's profile list, reading its id and name from the model on each
 * access and showing the name through ToString.
 */
namespace App
{
    internal sealed class ProfileItem
    {
        private readonly BatchItem _model;

        public ProfileItem(BatchItem model)
        {
            _model = model;
        }

        public string ProfileId
        {
            get { return _model.ProfileId; }
        }

        public string Name
        {
            get { return _model.Name; }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
