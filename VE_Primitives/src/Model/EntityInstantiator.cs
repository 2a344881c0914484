using System;
using System.Collections.Generic;
using System.Linq;
using VE_Primitives.Entity;
using VentityGlobals;

namespace VE_Primitives.Model
{
    /// <summary>
    /// Instantiate Input Entities
    /// </summary>
    public class EntityInstantiator
    {
        /// <summary>
        /// Model.
        /// </summary>
        public RuntimeModel MyRuntimeModel { get; set; }


        /// <summary>
        /// The input data.
        /// </summary>
        public List<IModelInputData> InputData { get; set; }

    
        /// <summary>
        /// Collects the entities created during one call so their local initialization groups run
        /// only after all of them exist. It is replaced with an empty set at the end of each call.
        /// </summary>
        public HashSet<VE_EntityTypeBase> localProcessingEntities { get; set; }

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="modelInputData"></param>
        public EntityInstantiator(IRuntimeModel model, List<IModelInputData> modelInputData)
        {
            MyRuntimeModel = model as RuntimeModel;
            InputData = modelInputData;
        }


        /// <summary>
        /// Create Input Entities
        /// </summary>
        public void InstantiateEntities(int currentTimeSlice)
        {
            int inputDataCount = InputData.Count;

            localProcessingEntities = new HashSet<VE_EntityTypeBase>();

            if (!MyRuntimeModel.IsRelativeTime)
            {

                for (int i = 0; i < inputDataCount; i++)
                {
                    InstantiateFastInputEntitiesByCalendarTime( i, currentTimeSlice);
                }
            }
            else
            {
                for (int i = 0; i < inputDataCount; i++)
                {
                    InstantiateFastInputEntitiesByRelativeTime( i, currentTimeSlice);
                }
            }

            // Runs after every input data index has been processed, so the groups can see all
            // entities created in this slice. The HashSet ensures each entity is processed once.
            foreach (VE_EntityTypeBase entity in localProcessingEntities)
            {
                entity.ProcessLocalInitializationGroup();
            }
            localProcessingEntities = new HashSet<VE_EntityTypeBase>();
        }

        /// <summary>
        /// Create Singulars
        /// </summary>
        public void InstantiateSingulars()
        {
            localProcessingEntities = new HashSet<VE_EntityTypeBase>();

            // Order matters: singular types and the default model first, then singleton input
            // entities from slice 0, then local initialization.
            InstantiateSingularEntities();
            InstantiateDefaultModelEntity();

            int inputDataCount = InputData.Count;
            
            if (!MyRuntimeModel.IsRelativeTime)
            {
                for (int i = 0; i < inputDataCount; i++)
                {
                    InstantiateSingletonEntitiesByCalendarTime(i);
                }
            }
            else
            {
                for (int i = 0; i < inputDataCount; i++)
                {
                    InstantiateSingletonEntitiesByRelativeTime(i);
                }
            }

            LocalInitializationSingularEntities();
            localProcessingEntities = new HashSet<VE_EntityTypeBase>();
        }

        private void InstantiateFastInputEntitiesByRelativeTime(int inputDataIndex, int currentTimeSlice)
        {
            IModelInputData inputData = InputData[inputDataIndex];

            //Get the times associated with this time step (will typically be just one.)
            Dictionary<int, List<double>> mapTimeSlicesToRelativeTimeKeys =
                    MyRuntimeModel.MapDataTimeSlicesToRelativeTimeKeys[inputDataIndex];

            //If there are actually times with entities.
            if (mapTimeSlicesToRelativeTimeKeys.ContainsKey(currentTimeSlice))
            {
                //For each map of entity type to entities (typically only one for the entire timestep)
                foreach (double key in mapTimeSlicesToRelativeTimeKeys[currentTimeSlice])
                {
                    //Create all the entities at this time step (typically only one time step each time slice)
                    foreach (KeyValuePair<string, IEntityTypeData> entitytypedata in inputData.MapEntitiesByTime[key])
                    {

                        //Don't instantiated singletons like model, singleton indicates only one  in the model, typically one for entire model at the beginning.
                        if (!inputData.SingularEntityTypes.Contains(entitytypedata.Key))
                        {
                            //This is instantiating non singular entities at this time slice.
                            foreach (KeyValuePair<IEntityKey, IFastInputEntity> entity in entitytypedata.Value.Entities)
                            {
                                // Singular types are skipped here because InstantiateSingulars
                                // creates them once at the start.
                                InstantiateEntity(entity.Value);
                            }
                        }
                    }
                }

                //Initialize attributes.  Useful for initializing attributes for entities with custom AttributeInitialization implemented.
                MyRuntimeModel.ProcessInitializeAttributes();
            }
        }
        private void InstantiateSingletonEntitiesByRelativeTime(int inputDataIndex)
        {
            // Singleton entities are taken only from time slice 0.
            int currentTimeSlice = 0;
            IModelInputData inputData = InputData[inputDataIndex];

            //Get the times associated with this time step (will typically be just one.)
            Dictionary<int, List<double>> mapTimeSlicesToRelativeTimeKeys = MyRuntimeModel.MapDataTimeSlicesToRelativeTimeKeys[inputDataIndex];

            //If there are actually times with entities.
            if (mapTimeSlicesToRelativeTimeKeys.ContainsKey(currentTimeSlice))
            {
                //For each map of entity type to entities (typically only one for the entire timestep)
                foreach (double key in mapTimeSlicesToRelativeTimeKeys[currentTimeSlice])
                {
                    //Create all the entities at this time step (typically only one time step each time slice)
                    foreach (KeyValuePair<string, IEntityTypeData> entitytypedata in inputData.MapEntitiesByTime[key])
                    {
                        if (inputData.SingularEntityTypes.Contains(entitytypedata.Key))
                        {
                            foreach (KeyValuePair<IEntityKey, IFastInputEntity> entity in entitytypedata.Value.Entities)
                            {
                                //This is for instantiating singletons for entity types like model, singleton indicates only one  in the model, typically one for entire model at the beginning.
                                InstantiateEntity(entity.Value);
                            }
                        }

                    }
                }
            }
        }

        private void InstantiateFastInputEntitiesByCalendarTime(int inputDataIndex, int currentTimeSlice)
        {
            IModelInputData inputData = InputData[inputDataIndex];
            
            //Get the times associated with this time step (will typically be just one.)
            Dictionary<int, List<DateTime>> mapTimeSlicesToCalendarTimeKeys =
                    MyRuntimeModel.MapDataTimeSlicesToCalendarTimeKeys[inputDataIndex];

            //If there are actually times with entities.
            if (mapTimeSlicesToCalendarTimeKeys.ContainsKey(currentTimeSlice))
            {
                //For each map of entity type to entities (typically only one for the entire timestep)
                foreach (DateTime key in mapTimeSlicesToCalendarTimeKeys[currentTimeSlice])
                {
                    //Create all the entities at this time step (typically only one time step each time slice)
                    foreach (KeyValuePair<string, IEntityTypeData> entitytypedata in inputData.MapEntitiesByCalendarTime[key])
                    {

                        //Don't instantiated singletons like model, singleton indicates only one  in the model, typically one for entire model at the beginning.
                        if (!inputData.SingularEntityTypes.Contains(entitytypedata.Key))
                        {
                            //This is instantiating non singular entities at this time slice.
                            foreach (KeyValuePair<IEntityKey, IFastInputEntity> entity in entitytypedata.Value.Entities)
                            {                               
                                InstantiateEntity(entity.Value);
                            }
                        }
                    }
                }
                //Initialize attributes.  Useful for initializing attributes for entities with custom AttributeInitialization implemented.
                MyRuntimeModel.ProcessInitializeAttributes();
            }
        }
        private void InstantiateSingletonEntitiesByCalendarTime(int inputDataIndex)
        {
            int currentTimeSlice = 0;
            IModelInputData inputData = InputData[inputDataIndex];

            //Get the times associated with this time step (will typically be just one.)
            Dictionary<int, List<DateTime>> mapTimeSlicesToCalendarTimeKeys =
                    MyRuntimeModel.MapDataTimeSlicesToCalendarTimeKeys[inputDataIndex];

            //If there are actually times with entities.
            if (mapTimeSlicesToCalendarTimeKeys.ContainsKey(currentTimeSlice))
            {
                //For each map of entity type to entities (typically only one for the entire timestep)
                foreach (DateTime key in mapTimeSlicesToCalendarTimeKeys[currentTimeSlice])
                {
                    //Create all the entities at this time step (typically only one time step each time slice)
                    foreach (KeyValuePair<string, IEntityTypeData> entitytypedata in inputData.MapEntitiesByCalendarTime[key])
                    {
                        //This handles initialization of the singletons.
                        if (inputData.SingularEntityTypes.Contains(entitytypedata.Key))
                        {
                            foreach (KeyValuePair<IEntityKey, IFastInputEntity> entity in entitytypedata.Value.Entities)
                            {
                                InstantiateEntity(entity.Value);
                            }
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Instantiate an input entity with the given
        /// </summary>
        /// <param name="inputEntity"></param>
        private void InstantiateEntity(IFastInputEntity inputEntity)
        {
            // Values are applied in this order: attributes, variables, then lookups. All of them
            // are set before ConfigureInternals and Initialize.
            VE_EntityTypeBase entity = MyRuntimeModel.CreateEntity(inputEntity.EntityTypeIndex, inputEntity.EntityUID, inputEntity.EntityKey.Name);

            foreach (var attribute in inputEntity.AttributeValues)
            {
                entity.SetAttribute(attribute.Item1, attribute.Item2);
            }

            foreach (var variable in inputEntity.VariableValues)
            {
                entity.SetValue(variable.Item1, variable.Item2);
            }
             
            foreach (var tableFunction in inputEntity.TableFunctionValues)
            {
                entity.SetLookup(tableFunction.Item1, tableFunction.Item2);
            }

            // An entity that is already configured keeps its configuration. Only the values set
            // above change.
            if (!entity.HasBeenInternallyConfigured)
            {
                entity.ConfigureInternals();
                entity.Initialize();
            }

            // Queued so that ProcessInitializeAttributes can retry its attribute initialization
            // later.
            if (entity.AttributeInitializationException)
            { 
                MyRuntimeModel.AddToInitializeAttributess(entity);
            }

            localProcessingEntities.Add(entity);
        }

        private void InstantiateDefaultModelEntity()
        {
            // Looks up the entity type named "model". The shown code does not check the returned
            // index before creating the entity.
            int modelEntityTypeIndex = MyRuntimeModel.GetEntityTypeNameIndex("model");

            VE_EntityTypeBase entity = MyRuntimeModel.CreateEntity(modelEntityTypeIndex, "Model");
            if(entity == null)
            {
                // Aborts the load, because later steps rely on the model entity.
                throw new System.ApplicationException("Could not instantiate model entity");
            }
            // Variable names must match exactly. The relative start, end and step are written even
            // when the run uses calendar time.
            int index = entity.GetIndexOfVariableNamed("Initial Time");
            entity.SetValue(index, MyRuntimeModel.RelativeStartTime);

            index = entity.GetIndexOfVariableNamed("Final Time");
            entity.SetValue(index, MyRuntimeModel.RelativeEndTime);

            index = entity.GetIndexOfVariableNamed("Time Step");
            entity.SetValue(index, MyRuntimeModel.RTModel_RelativeTimeStep);

            if (!entity.HasBeenInternallyConfigured)
            {
                entity.ConfigureInternals();
                entity.Initialize();
            }
        }

        private void InstantiateSingularEntities()
        {
            List<string> singularEntityTypes = MyRuntimeModel.GetSingularEntityTypes();

            foreach (string singularEntityType in singularEntityTypes)
            {
                int singularEntityTypeIndex = MyRuntimeModel.GetEntityTypeNameIndex(singularEntityType);

                VE_EntityTypeBase entity = MyRuntimeModel.CreateEntity(singularEntityTypeIndex, singularEntityType);

                if (!entity.HasBeenInternallyConfigured)
                {
                    entity.ConfigureInternals();
                    entity.Initialize();
                }
            }
        }

        private void LocalInitializationSingularEntities()
        {
            List<string> singularEntityTypes = MyRuntimeModel.GetSingularEntityTypes();

            foreach (string singularEntityType in singularEntityTypes)
            {
                int singularEntityTypeIndex = MyRuntimeModel.GetEntityTypeNameIndex(singularEntityType);

                // Creates the singular entity again by type index and type name, using the same
                // arguments as InstantiateSingularEntities, and runs its local initialization
                // group.
                VE_EntityTypeBase entity = MyRuntimeModel.CreateEntity(singularEntityTypeIndex, singularEntityType);

                entity.ProcessLocalInitializationGroup();
            }
        }
    }
}
