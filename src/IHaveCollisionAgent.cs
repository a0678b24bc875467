public interface IHaveCollisionAgent
{
    CollisionAgent GetCollisionAgent();
}
