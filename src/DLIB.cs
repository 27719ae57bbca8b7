/// <summary>
/// Data carried when a projectile hits something.
/// </summary>
public class dlib
{
    //damageInstance for information to be passed through when a projectile impacts something
    public class damageInstance
    {
        private SERVER_EntityScript source;
        private float damage;

        public damageInstance(SERVER_EntityScript source, float damage)
        {
            this.source = source;
            this.damage = damage;
        }
    }
}
