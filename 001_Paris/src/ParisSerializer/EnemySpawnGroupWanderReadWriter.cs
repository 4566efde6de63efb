namespace ParisSerializer {
    
    
    /// <summary>
    /// Layout shared by the group-wandering enemies (Buzzer, RoadkillRodney). EnemySpawnGroupWander tags
    /// no properties of its own, so its stream is exactly what EnemySpawnReadWriter writes. It creates no
    /// object; the derived handlers create theirs before calling it.
    /// </summary>
    public class EnemySpawnGroupWanderReadWriter : EnemySpawnReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.EnemySpawnGroupWander";
        }
        
        public override int VERSION {
            get {
                return -735023289;
            }
        }
        
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.EnemySpawnGroupWander enemySpawnGroupWander_TypedObject = ((Paris.Game.Actor.EnemySpawnGroupWander)(obj));
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.EnemySpawnGroupWander enemySpawnGroupWander_TypedObject = ((Paris.Game.Actor.EnemySpawnGroupWander)(obj));
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.EnemySpawnGroupWander enemySpawnGroupWander_TypedObject = ((Paris.Game.Actor.EnemySpawnGroupWander)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(EnemySpawnGroupWanderReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
