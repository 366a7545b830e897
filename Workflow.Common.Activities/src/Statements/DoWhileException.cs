#pragma warning disable 1591

namespace Workflow.Common.Activities.Statements {
    
    
    /// <summary>
    /// DoWhileException - do while exception
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class DoWhileException : System.Activities.Activity, System.ComponentModel.ISupportInitialize, System.Activities.XamlIntegration.ICompiledExpressionRoot {
        
        private bool _contentLoaded;
        
        private System.Activities.OutArgument<int> _AttemptCount;
        
        private System.Activities.InArgument<System.TimeSpan> _DelayBetweenAttempt;
        
        private System.Activities.InArgument<int> _MaxAttemptCount;
        
        private System.Activities.InArgument<bool> _PersistBetweenAttempt;
        
        private System.Activities.OutArgument<bool> _Success;
        
        private System.Activities.ActivityAction<System.Exception> _ExceptionHandler;
        
        private System.Activities.ActivityAction<int, int> _ExecuteAction;
        
        private System.Activities.Activity rootActivity;
        
        private object dataContextActivities;
        
        private bool forImplementation = true;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public DoWhileException() {
            this.InitializeComponent();
        }
        
        public System.Activities.OutArgument<int> AttemptCount {
            get {
                return _AttemptCount;
            }
            set {
                _AttemptCount = value;
            }
        }
        
        public System.Activities.InArgument<System.TimeSpan> DelayBetweenAttempt {
            get {
                return _DelayBetweenAttempt;
            }
            set {
                _DelayBetweenAttempt = value;
            }
        }
        
        public System.Activities.InArgument<int> MaxAttemptCount {
            get {
                return _MaxAttemptCount;
            }
            set {
                _MaxAttemptCount = value;
            }
        }
        
        public System.Activities.InArgument<bool> PersistBetweenAttempt {
            get {
                return _PersistBetweenAttempt;
            }
            set {
                _PersistBetweenAttempt = value;
            }
        }
        
        public System.Activities.OutArgument<bool> Success {
            get {
                return _Success;
            }
            set {
                _Success = value;
            }
        }
        
        public System.Activities.ActivityAction<System.Exception> ExceptionHandler {
            get {
                return _ExceptionHandler;
            }
            set {
                _ExceptionHandler = value;
            }
        }
        
        public System.Activities.ActivityAction<int, int> ExecuteAction {
            get {
                return _ExecuteAction;
            }
            set {
                _ExecuteAction = value;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            bool isInitialized = false;
            this.BeforeInitializeComponent(ref isInitialized);
            if (isInitialized) {
                return;
            }
            string resourceLocater = this.FindResource();
            System.IO.Stream stream = typeof(DoWhileException).Assembly.GetManifestResourceStream(resourceLocater);
            System.Xml.XmlReader xamlReader = null;
            System.Xaml.XamlReader reader = null;
            System.Xaml.XamlObjectWriter writer = null;
            try {
                System.Xaml.XamlSchemaContext schemaContext = XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
                xamlReader = System.Xml.XmlReader.Create(stream);
                System.Xaml.XamlXmlReaderSettings readerSettings = new System.Xaml.XamlXmlReaderSettings();
                readerSettings.LocalAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                readerSettings.AllowProtectedMembersOnRoot = true;
                reader = new System.Xaml.XamlXmlReader(xamlReader, schemaContext, readerSettings);
                System.Xaml.XamlObjectWriterSettings writerSettings = new System.Xaml.XamlObjectWriterSettings();
                writerSettings.RootObjectInstance = this;
                writerSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(DoWhileException));
                writer = new System.Xaml.XamlObjectWriter(schemaContext, writerSettings);
                System.Xaml.XamlServices.Transform(reader, writer);
            }
            finally {
                if ((xamlReader != null)) {
                    ((System.IDisposable)(xamlReader)).Dispose();
                }
                if ((reader != null)) {
                    ((System.IDisposable)(reader)).Dispose();
                }
                if ((writer != null)) {
                    ((System.IDisposable)(writer)).Dispose();
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        private string FindResource() {
            string[] resourceNames = typeof(DoWhileException).Assembly.GetManifestResourceNames();
            for (int i = 0; (i < resourceNames.Length); i = (i + 1)) {
                if ((resourceNames[i].Contains(".DoWhileException.g.xaml") || resourceNames[i].Equals("DoWhileException.g.xaml"))) {
                    return resourceNames[i];
                }
            }
            throw new System.InvalidOperationException("Resource not found.");
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        void System.ComponentModel.ISupportInitialize.BeginInit() {
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        void System.ComponentModel.ISupportInitialize.EndInit() {
            this.InitializeComponent();
        }
        
        private void BeforeInitializeComponent(ref bool isInitialized) {
            if (isInitialized) {
                return;
            }
            System.Activities.XamlIntegration.ActivityXamlServices.InitializeComponent(typeof(DoWhileException), this);
            isInitialized = true;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.BrowsableAttribute(false)]
        public string GetLanguage() {
            return @"C#";
        }
        
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public object InvokeExpression(int expressionId, System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext) {
            if ((this.rootActivity == null)) {
                this.rootActivity = this;
            }
            if ((this.dataContextActivities == null)) {
                this.dataContextActivities = DoWhileException_TypedDataContext0_ForReadOnly.GetDataContextActivitiesHelper(this.rootActivity, this.forImplementation);
            }
            if ((expressionId == 0)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext0_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[0] == null)) {
                    cachedDataContexts[0] = new DoWhileException_TypedDataContext0_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext0_ForReadOnly dataContext = ((DoWhileException_TypedDataContext0_ForReadOnly)(cachedDataContexts[0]));
                return dataContext.ValueType___Expr0Get();
            }
            if ((expressionId == 1)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext1.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[1] == null)) {
                    cachedDataContexts[1] = new DoWhileException_TypedDataContext1(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext1 dataContext = ((DoWhileException_TypedDataContext1)(cachedDataContexts[1]));
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr1Get), new System.Action<bool>(dataContext.ValueType___Expr1Set), expressionId, this.rootActivity, activityContext);
            }
            if ((expressionId == 2)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext1.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[1] == null)) {
                    cachedDataContexts[1] = new DoWhileException_TypedDataContext1(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext1 dataContext = ((DoWhileException_TypedDataContext1)(cachedDataContexts[1]));
                return dataContext.GetLocation<int>(new System.Func<int>(dataContext.ValueType___Expr2Get), new System.Action<int>(dataContext.ValueType___Expr2Set), expressionId, this.rootActivity, activityContext);
            }
            if ((expressionId == 3)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[2] == null)) {
                    cachedDataContexts[2] = new DoWhileException_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext1_ForReadOnly dataContext = ((DoWhileException_TypedDataContext1_ForReadOnly)(cachedDataContexts[2]));
                return dataContext.ValueType___Expr3Get();
            }
            if ((expressionId == 4)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[2] == null)) {
                    cachedDataContexts[2] = new DoWhileException_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext1_ForReadOnly dataContext = ((DoWhileException_TypedDataContext1_ForReadOnly)(cachedDataContexts[2]));
                return dataContext.ValueType___Expr4Get();
            }
            if ((expressionId == 5)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext1_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[2] == null)) {
                    cachedDataContexts[2] = new DoWhileException_TypedDataContext1_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext1_ForReadOnly dataContext = ((DoWhileException_TypedDataContext1_ForReadOnly)(cachedDataContexts[2]));
                return dataContext.ValueType___Expr5Get();
            }
            if ((expressionId == 6)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext3_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[3] == null)) {
                    cachedDataContexts[3] = new DoWhileException_TypedDataContext3_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext3_ForReadOnly dataContext = ((DoWhileException_TypedDataContext3_ForReadOnly)(cachedDataContexts[3]));
                return dataContext.ValueType___Expr6Get();
            }
            if ((expressionId == 7)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext3.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[4] == null)) {
                    cachedDataContexts[4] = new DoWhileException_TypedDataContext3(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext3 dataContext = ((DoWhileException_TypedDataContext3)(cachedDataContexts[4]));
                return dataContext.GetLocation<int>(new System.Func<int>(dataContext.ValueType___Expr7Get), new System.Action<int>(dataContext.ValueType___Expr7Set), expressionId, this.rootActivity, activityContext);
            }
            if ((expressionId == 8)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext3.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[4] == null)) {
                    cachedDataContexts[4] = new DoWhileException_TypedDataContext3(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext3 dataContext = ((DoWhileException_TypedDataContext3)(cachedDataContexts[4]));
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr8Get), new System.Action<bool>(dataContext.ValueType___Expr8Set), expressionId, this.rootActivity, activityContext);
            }
            if ((expressionId == 9)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext3_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[3] == null)) {
                    cachedDataContexts[3] = new DoWhileException_TypedDataContext3_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext3_ForReadOnly dataContext = ((DoWhileException_TypedDataContext3_ForReadOnly)(cachedDataContexts[3]));
                return dataContext.ValueType___Expr9Get();
            }
            if ((expressionId == 10)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext3_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[3] == null)) {
                    cachedDataContexts[3] = new DoWhileException_TypedDataContext3_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext3_ForReadOnly dataContext = ((DoWhileException_TypedDataContext3_ForReadOnly)(cachedDataContexts[3]));
                return dataContext.ValueType___Expr10Get();
            }
            if ((expressionId == 11)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext3.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[4] == null)) {
                    cachedDataContexts[4] = new DoWhileException_TypedDataContext3(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext3 dataContext = ((DoWhileException_TypedDataContext3)(cachedDataContexts[4]));
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr11Get), new System.Action<bool>(dataContext.ValueType___Expr11Set), expressionId, this.rootActivity, activityContext);
            }
            if ((expressionId == 12)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext4_ForReadOnly.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[5] == null)) {
                    cachedDataContexts[5] = new DoWhileException_TypedDataContext4_ForReadOnly(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext4_ForReadOnly dataContext = ((DoWhileException_TypedDataContext4_ForReadOnly)(cachedDataContexts[5]));
                return dataContext.ValueType___Expr12Get();
            }
            if ((expressionId == 13)) {
                System.Activities.XamlIntegration.CompiledDataContext[] cachedDataContexts = DoWhileException_TypedDataContext4.GetCompiledDataContextCacheHelper(this.dataContextActivities, activityContext, this.rootActivity, this.forImplementation, 7);
                if ((cachedDataContexts[6] == null)) {
                    cachedDataContexts[6] = new DoWhileException_TypedDataContext4(locations, activityContext, true);
                }
                DoWhileException_TypedDataContext4 dataContext = ((DoWhileException_TypedDataContext4)(cachedDataContexts[6]));
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr13Get), new System.Action<bool>(dataContext.ValueType___Expr13Set), expressionId, this.rootActivity, activityContext);
            }
            return null;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        public object InvokeExpression(int expressionId, System.Collections.Generic.IList<System.Activities.Location> locations) {
            if ((this.rootActivity == null)) {
                this.rootActivity = this;
            }
            if ((expressionId == 0)) {
                DoWhileException_TypedDataContext0_ForReadOnly dataContext = new DoWhileException_TypedDataContext0_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr0Get();
            }
            if ((expressionId == 1)) {
                DoWhileException_TypedDataContext1 dataContext = new DoWhileException_TypedDataContext1(locations, true);
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr1Get), new System.Action<bool>(dataContext.ValueType___Expr1Set));
            }
            if ((expressionId == 2)) {
                DoWhileException_TypedDataContext1 dataContext = new DoWhileException_TypedDataContext1(locations, true);
                return dataContext.GetLocation<int>(new System.Func<int>(dataContext.ValueType___Expr2Get), new System.Action<int>(dataContext.ValueType___Expr2Set));
            }
            if ((expressionId == 3)) {
                DoWhileException_TypedDataContext1_ForReadOnly dataContext = new DoWhileException_TypedDataContext1_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr3Get();
            }
            if ((expressionId == 4)) {
                DoWhileException_TypedDataContext1_ForReadOnly dataContext = new DoWhileException_TypedDataContext1_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr4Get();
            }
            if ((expressionId == 5)) {
                DoWhileException_TypedDataContext1_ForReadOnly dataContext = new DoWhileException_TypedDataContext1_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr5Get();
            }
            if ((expressionId == 6)) {
                DoWhileException_TypedDataContext3_ForReadOnly dataContext = new DoWhileException_TypedDataContext3_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr6Get();
            }
            if ((expressionId == 7)) {
                DoWhileException_TypedDataContext3 dataContext = new DoWhileException_TypedDataContext3(locations, true);
                return dataContext.GetLocation<int>(new System.Func<int>(dataContext.ValueType___Expr7Get), new System.Action<int>(dataContext.ValueType___Expr7Set));
            }
            if ((expressionId == 8)) {
                DoWhileException_TypedDataContext3 dataContext = new DoWhileException_TypedDataContext3(locations, true);
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr8Get), new System.Action<bool>(dataContext.ValueType___Expr8Set));
            }
            if ((expressionId == 9)) {
                DoWhileException_TypedDataContext3_ForReadOnly dataContext = new DoWhileException_TypedDataContext3_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr9Get();
            }
            if ((expressionId == 10)) {
                DoWhileException_TypedDataContext3_ForReadOnly dataContext = new DoWhileException_TypedDataContext3_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr10Get();
            }
            if ((expressionId == 11)) {
                DoWhileException_TypedDataContext3 dataContext = new DoWhileException_TypedDataContext3(locations, true);
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr11Get), new System.Action<bool>(dataContext.ValueType___Expr11Set));
            }
            if ((expressionId == 12)) {
                DoWhileException_TypedDataContext4_ForReadOnly dataContext = new DoWhileException_TypedDataContext4_ForReadOnly(locations, true);
                return dataContext.ValueType___Expr12Get();
            }
            if ((expressionId == 13)) {
                DoWhileException_TypedDataContext4 dataContext = new DoWhileException_TypedDataContext4(locations, true);
                return dataContext.GetLocation<bool>(new System.Func<bool>(dataContext.ValueType___Expr13Get), new System.Action<bool>(dataContext.ValueType___Expr13Set));
            }
            return null;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.BrowsableAttribute(false)]
        public bool CanExecuteExpression(string expressionText, bool isReference, System.Collections.Generic.IList<System.Activities.LocationReference> locations, out int expressionId) {
            if (((isReference == false) 
                        && (expressionText == "TimeSpan.FromSeconds(5)"))) {
                if (DoWhileException_TypedDataContext0_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 0;
                    return true;
                }
            }
            if (((isReference == true) 
                        && (expressionText == "Success"))) {
                if (DoWhileException_TypedDataContext1.Validate(locations, true, 0)) {
                    expressionId = 1;
                    return true;
                }
            }
            if (((isReference == true) 
                        && (expressionText == "AttemptCount"))) {
                if (DoWhileException_TypedDataContext1.Validate(locations, true, 0)) {
                    expressionId = 2;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "PersistBetweenAttempt"))) {
                if (DoWhileException_TypedDataContext1_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 3;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "MaxAttemptCount"))) {
                if (DoWhileException_TypedDataContext1_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 4;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "DelayBetweenAttempt"))) {
                if (DoWhileException_TypedDataContext1_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 5;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "Argument1"))) {
                if (DoWhileException_TypedDataContext3_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 6;
                    return true;
                }
            }
            if (((isReference == true) 
                        && (expressionText == "AttemptCount"))) {
                if (DoWhileException_TypedDataContext3.Validate(locations, true, 0)) {
                    expressionId = 7;
                    return true;
                }
            }
            if (((isReference == true) 
                        && (expressionText == "Result"))) {
                if (DoWhileException_TypedDataContext3.Validate(locations, true, 0)) {
                    expressionId = 8;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "Argument2"))) {
                if (DoWhileException_TypedDataContext3_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 9;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "Argument1"))) {
                if (DoWhileException_TypedDataContext3_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 10;
                    return true;
                }
            }
            if (((isReference == true) 
                        && (expressionText == "Result"))) {
                if (DoWhileException_TypedDataContext3.Validate(locations, true, 0)) {
                    expressionId = 11;
                    return true;
                }
            }
            if (((isReference == false) 
                        && (expressionText == "exception"))) {
                if (DoWhileException_TypedDataContext4_ForReadOnly.Validate(locations, true, 0)) {
                    expressionId = 12;
                    return true;
                }
            }
            if (((isReference == true) 
                        && (expressionText == "Result"))) {
                if (DoWhileException_TypedDataContext4.Validate(locations, true, 0)) {
                    expressionId = 13;
                    return true;
                }
            }
            expressionId = -1;
            return false;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        public System.Collections.Generic.IList<string> GetRequiredLocations(int expressionId) {
            return null;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        public System.Linq.Expressions.Expression GetExpressionTreeForExpression(int expressionId, System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) {
            if ((expressionId == 0)) {
                return new DoWhileException_TypedDataContext0_ForReadOnly(locationReferences).__Expr0GetTree();
            }
            if ((expressionId == 1)) {
                return new DoWhileException_TypedDataContext1(locationReferences).__Expr1GetTree();
            }
            if ((expressionId == 2)) {
                return new DoWhileException_TypedDataContext1(locationReferences).__Expr2GetTree();
            }
            if ((expressionId == 3)) {
                return new DoWhileException_TypedDataContext1_ForReadOnly(locationReferences).__Expr3GetTree();
            }
            if ((expressionId == 4)) {
                return new DoWhileException_TypedDataContext1_ForReadOnly(locationReferences).__Expr4GetTree();
            }
            if ((expressionId == 5)) {
                return new DoWhileException_TypedDataContext1_ForReadOnly(locationReferences).__Expr5GetTree();
            }
            if ((expressionId == 6)) {
                return new DoWhileException_TypedDataContext3_ForReadOnly(locationReferences).__Expr6GetTree();
            }
            if ((expressionId == 7)) {
                return new DoWhileException_TypedDataContext3(locationReferences).__Expr7GetTree();
            }
            if ((expressionId == 8)) {
                return new DoWhileException_TypedDataContext3(locationReferences).__Expr8GetTree();
            }
            if ((expressionId == 9)) {
                return new DoWhileException_TypedDataContext3_ForReadOnly(locationReferences).__Expr9GetTree();
            }
            if ((expressionId == 10)) {
                return new DoWhileException_TypedDataContext3_ForReadOnly(locationReferences).__Expr10GetTree();
            }
            if ((expressionId == 11)) {
                return new DoWhileException_TypedDataContext3(locationReferences).__Expr11GetTree();
            }
            if ((expressionId == 12)) {
                return new DoWhileException_TypedDataContext4_ForReadOnly(locationReferences).__Expr12GetTree();
            }
            if ((expressionId == 13)) {
                return new DoWhileException_TypedDataContext4(locationReferences).__Expr13GetTree();
            }
            return null;
        }
        
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private class DoWhileException_TypedDataContext0 : System.Activities.XamlIntegration.CompiledDataContext {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public DoWhileException_TypedDataContext0(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext0.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext0(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext0.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext0(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static object GetDataContextActivitiesHelper(System.Activities.Activity compiledRoot, bool forImplementation) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetDataContextActivities(compiledRoot, forImplementation);
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 0))) {
                    return false;
                }
                DoWhileException_TypedDataContext0.expectedLocationsCount = 0;
                return true;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private class DoWhileException_TypedDataContext0_ForReadOnly : System.Activities.XamlIntegration.CompiledDataContext {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public DoWhileException_TypedDataContext0_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext0_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext0_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext0_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext0_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static object GetDataContextActivitiesHelper(System.Activities.Activity compiledRoot, bool forImplementation) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetDataContextActivities(compiledRoot, forImplementation);
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
            }
            
            internal System.Linq.Expressions.Expression __Expr0GetTree() {
                System.Linq.Expressions.Expression<System.Func<System.TimeSpan>> expression = ((System.Linq.Expressions.Expression<System.Func<System.TimeSpan>>)(() => System.TimeSpan.FromSeconds(5)));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public System.TimeSpan __Expr0Get() {
                return System.TimeSpan.FromSeconds(5);
            }
            
            public System.TimeSpan ValueType___Expr0Get() {
                this.GetValueTypeValues();
                return this.__Expr0Get();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 0))) {
                    return false;
                }
                DoWhileException_TypedDataContext0_ForReadOnly.expectedLocationsCount = 0;
                return true;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        private class DoWhileException_TypedDataContext1 : DoWhileException_TypedDataContext0 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            protected bool Success;
            
            protected int AttemptCount;
            
            protected bool PersistBetweenAttempt;
            
            protected int MaxAttemptCount;
            
            protected System.TimeSpan DelayBetweenAttempt;
            
            public DoWhileException_TypedDataContext1(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext1.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext1(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext1.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext1(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr1GetTree() {
                System.Linq.Expressions.Expression<System.Func<bool>> expression = ((System.Linq.Expressions.Expression<System.Func<bool>>)(() => this.Success));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public bool __Expr1Get() {
                return this.Success;
            }
            
            public bool ValueType___Expr1Get() {
                this.GetValueTypeValues();
                return this.__Expr1Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr1Set(bool value) {
                this.Success = value;
            }
            
            public void ValueType___Expr1Set(bool value) {
                this.GetValueTypeValues();
                this.__Expr1Set(value);
                this.SetValueTypeValues();
            }
            
            internal System.Linq.Expressions.Expression __Expr2GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expression = ((System.Linq.Expressions.Expression<System.Func<int>>)(() => this.AttemptCount));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr2Get() {
                return this.AttemptCount;
            }
            
            public int ValueType___Expr2Get() {
                this.GetValueTypeValues();
                return this.__Expr2Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr2Set(int value) {
                this.AttemptCount = value;
            }
            
            public void ValueType___Expr2Set(int value) {
                this.GetValueTypeValues();
                this.__Expr2Set(value);
                this.SetValueTypeValues();
            }
            
            protected override void GetValueTypeValues() {
                this.Success = ((bool)(this.GetVariableValue(this.locationsOffset)));
                this.AttemptCount = ((int)(this.GetVariableValue((1 + this.locationsOffset))));
                this.PersistBetweenAttempt = ((bool)(this.GetVariableValue((2 + this.locationsOffset))));
                this.MaxAttemptCount = ((int)(this.GetVariableValue((3 + this.locationsOffset))));
                this.DelayBetweenAttempt = ((System.TimeSpan)(this.GetVariableValue((4 + this.locationsOffset))));
                base.GetValueTypeValues();
            }
            
            protected override void SetValueTypeValues() {
                this.SetVariableValue(this.locationsOffset, this.Success);
                this.SetVariableValue((1 + this.locationsOffset), this.AttemptCount);
                this.SetVariableValue((2 + this.locationsOffset), this.PersistBetweenAttempt);
                this.SetVariableValue((3 + this.locationsOffset), this.MaxAttemptCount);
                this.SetVariableValue((4 + this.locationsOffset), this.DelayBetweenAttempt);
                base.SetValueTypeValues();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 5))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 5);
                }
                DoWhileException_TypedDataContext1.expectedLocationsCount = 5;
                if (((locationReferences[offset].Name != "Success") 
                            || (locationReferences[offset].Type != typeof(bool)))) {
                    return false;
                }
                if (((locationReferences[(offset + 1)].Name != "AttemptCount") 
                            || (locationReferences[(offset + 1)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 2)].Name != "PersistBetweenAttempt") 
                            || (locationReferences[(offset + 2)].Type != typeof(bool)))) {
                    return false;
                }
                if (((locationReferences[(offset + 3)].Name != "MaxAttemptCount") 
                            || (locationReferences[(offset + 3)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 4)].Name != "DelayBetweenAttempt") 
                            || (locationReferences[(offset + 4)].Type != typeof(System.TimeSpan)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext0.Validate(locationReferences, false, offset);
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        private class DoWhileException_TypedDataContext1_ForReadOnly : DoWhileException_TypedDataContext0_ForReadOnly {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            protected bool Success;
            
            protected int AttemptCount;
            
            protected bool PersistBetweenAttempt;
            
            protected int MaxAttemptCount;
            
            protected System.TimeSpan DelayBetweenAttempt;
            
            public DoWhileException_TypedDataContext1_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext1_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext1_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext1_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext1_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr3GetTree() {
                System.Linq.Expressions.Expression<System.Func<bool>> expression = ((System.Linq.Expressions.Expression<System.Func<bool>>)(() => this.PersistBetweenAttempt));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public bool __Expr3Get() {
                return this.PersistBetweenAttempt;
            }
            
            public bool ValueType___Expr3Get() {
                this.GetValueTypeValues();
                return this.__Expr3Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr4GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expression = ((System.Linq.Expressions.Expression<System.Func<int>>)(() => this.MaxAttemptCount));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr4Get() {
                return this.MaxAttemptCount;
            }
            
            public int ValueType___Expr4Get() {
                this.GetValueTypeValues();
                return this.__Expr4Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr5GetTree() {
                System.Linq.Expressions.Expression<System.Func<System.TimeSpan>> expression = ((System.Linq.Expressions.Expression<System.Func<System.TimeSpan>>)(() => this.DelayBetweenAttempt));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public System.TimeSpan __Expr5Get() {
                return this.DelayBetweenAttempt;
            }
            
            public System.TimeSpan ValueType___Expr5Get() {
                this.GetValueTypeValues();
                return this.__Expr5Get();
            }
            
            protected override void GetValueTypeValues() {
                this.Success = ((bool)(this.GetVariableValue(this.locationsOffset)));
                this.AttemptCount = ((int)(this.GetVariableValue((1 + this.locationsOffset))));
                this.PersistBetweenAttempt = ((bool)(this.GetVariableValue((2 + this.locationsOffset))));
                this.MaxAttemptCount = ((int)(this.GetVariableValue((3 + this.locationsOffset))));
                this.DelayBetweenAttempt = ((System.TimeSpan)(this.GetVariableValue((4 + this.locationsOffset))));
                base.GetValueTypeValues();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 5))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 5);
                }
                DoWhileException_TypedDataContext1_ForReadOnly.expectedLocationsCount = 5;
                if (((locationReferences[offset].Name != "Success") 
                            || (locationReferences[offset].Type != typeof(bool)))) {
                    return false;
                }
                if (((locationReferences[(offset + 1)].Name != "AttemptCount") 
                            || (locationReferences[(offset + 1)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 2)].Name != "PersistBetweenAttempt") 
                            || (locationReferences[(offset + 2)].Type != typeof(bool)))) {
                    return false;
                }
                if (((locationReferences[(offset + 3)].Name != "MaxAttemptCount") 
                            || (locationReferences[(offset + 3)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 4)].Name != "DelayBetweenAttempt") 
                            || (locationReferences[(offset + 4)].Type != typeof(System.TimeSpan)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext0_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        private class DoWhileException_TypedDataContext2 : DoWhileException_TypedDataContext1 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            protected int Argument1;
            
            protected int Argument2;
            
            protected bool Result;
            
            public DoWhileException_TypedDataContext2(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext2.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext2(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext2.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext2(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            protected override void GetValueTypeValues() {
                this.Argument1 = ((int)(this.GetVariableValue((5 + this.locationsOffset))));
                this.Argument2 = ((int)(this.GetVariableValue((6 + this.locationsOffset))));
                this.Result = ((bool)(this.GetVariableValue((7 + this.locationsOffset))));
                base.GetValueTypeValues();
            }
            
            protected override void SetValueTypeValues() {
                this.SetVariableValue((5 + this.locationsOffset), this.Argument1);
                this.SetVariableValue((6 + this.locationsOffset), this.Argument2);
                this.SetVariableValue((7 + this.locationsOffset), this.Result);
                base.SetValueTypeValues();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 8))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 8);
                }
                DoWhileException_TypedDataContext2.expectedLocationsCount = 8;
                if (((locationReferences[(offset + 5)].Name != "Argument1") 
                            || (locationReferences[(offset + 5)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 6)].Name != "Argument2") 
                            || (locationReferences[(offset + 6)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 7)].Name != "Result") 
                            || (locationReferences[(offset + 7)].Type != typeof(bool)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext1.Validate(locationReferences, false, offset);
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.BrowsableAttribute(false)]
        private class DoWhileException_TypedDataContext2_ForReadOnly : DoWhileException_TypedDataContext1_ForReadOnly {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            protected int Argument1;
            
            protected int Argument2;
            
            protected bool Result;
            
            public DoWhileException_TypedDataContext2_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext2_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext2_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext2_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext2_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            protected override void GetValueTypeValues() {
                this.Argument1 = ((int)(this.GetVariableValue((5 + this.locationsOffset))));
                this.Argument2 = ((int)(this.GetVariableValue((6 + this.locationsOffset))));
                this.Result = ((bool)(this.GetVariableValue((7 + this.locationsOffset))));
                base.GetValueTypeValues();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 8))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 8);
                }
                DoWhileException_TypedDataContext2_ForReadOnly.expectedLocationsCount = 8;
                if (((locationReferences[(offset + 5)].Name != "Argument1") 
                            || (locationReferences[(offset + 5)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 6)].Name != "Argument2") 
                            || (locationReferences[(offset + 6)].Type != typeof(int)))) {
                    return false;
                }
                if (((locationReferences[(offset + 7)].Name != "Result") 
                            || (locationReferences[(offset + 7)].Type != typeof(bool)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext1_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
        
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        private class DoWhileException_TypedDataContext3 : DoWhileException_TypedDataContext2 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public DoWhileException_TypedDataContext3(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext3.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext3(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext3.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext3(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            protected System.Func<int, int, bool> executeFunc {
                get {
                    return ((System.Func<int, int, bool>)(this.GetVariableValue((8 + this.locationsOffset))));
                }
                set {
                    this.SetVariableValue((8 + this.locationsOffset), value);
                }
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr7GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expression = ((System.Linq.Expressions.Expression<System.Func<int>>)(() => this.AttemptCount));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr7Get() {
                return this.AttemptCount;
            }
            
            public int ValueType___Expr7Get() {
                this.GetValueTypeValues();
                return this.__Expr7Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr7Set(int value) {
                this.AttemptCount = value;
            }
            
            public void ValueType___Expr7Set(int value) {
                this.GetValueTypeValues();
                this.__Expr7Set(value);
                this.SetValueTypeValues();
            }
            
            internal System.Linq.Expressions.Expression __Expr8GetTree() {
                System.Linq.Expressions.Expression<System.Func<bool>> expression = ((System.Linq.Expressions.Expression<System.Func<bool>>)(() => this.Result));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public bool __Expr8Get() {
                return this.Result;
            }
            
            public bool ValueType___Expr8Get() {
                this.GetValueTypeValues();
                return this.__Expr8Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr8Set(bool value) {
                this.Result = value;
            }
            
            public void ValueType___Expr8Set(bool value) {
                this.GetValueTypeValues();
                this.__Expr8Set(value);
                this.SetValueTypeValues();
            }
            
            internal System.Linq.Expressions.Expression __Expr11GetTree() {
                System.Linq.Expressions.Expression<System.Func<bool>> expression = ((System.Linq.Expressions.Expression<System.Func<bool>>)(() => this.Result));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public bool __Expr11Get() {
                return this.Result;
            }
            
            public bool ValueType___Expr11Get() {
                this.GetValueTypeValues();
                return this.__Expr11Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr11Set(bool value) {
                this.Result = value;
            }
            
            public void ValueType___Expr11Set(bool value) {
                this.GetValueTypeValues();
                this.__Expr11Set(value);
                this.SetValueTypeValues();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 9))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 9);
                }
                DoWhileException_TypedDataContext3.expectedLocationsCount = 9;
                if (((locationReferences[(offset + 8)].Name != "executeFunc") 
                            || (locationReferences[(offset + 8)].Type != typeof(System.Func<int, int, bool>)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext2.Validate(locationReferences, false, offset);
            }
        }
        
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private class DoWhileException_TypedDataContext3_ForReadOnly : DoWhileException_TypedDataContext2_ForReadOnly {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public DoWhileException_TypedDataContext3_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext3_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext3_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext3_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext3_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            protected System.Func<int, int, bool> executeFunc {
                get {
                    return ((System.Func<int, int, bool>)(this.GetVariableValue((8 + this.locationsOffset))));
                }
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr6GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expression = ((System.Linq.Expressions.Expression<System.Func<int>>)(() => this.Argument1));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr6Get() {
                return this.Argument1;
            }
            
            public int ValueType___Expr6Get() {
                this.GetValueTypeValues();
                return this.__Expr6Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr9GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expression = ((System.Linq.Expressions.Expression<System.Func<int>>)(() => this.Argument2));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr9Get() {
                return this.Argument2;
            }
            
            public int ValueType___Expr9Get() {
                this.GetValueTypeValues();
                return this.__Expr9Get();
            }
            
            internal System.Linq.Expressions.Expression __Expr10GetTree() {
                System.Linq.Expressions.Expression<System.Func<int>> expression = ((System.Linq.Expressions.Expression<System.Func<int>>)(() => this.Argument1));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public int __Expr10Get() {
                return this.Argument1;
            }
            
            public int ValueType___Expr10Get() {
                this.GetValueTypeValues();
                return this.__Expr10Get();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 9))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 9);
                }
                DoWhileException_TypedDataContext3_ForReadOnly.expectedLocationsCount = 9;
                if (((locationReferences[(offset + 8)].Name != "executeFunc") 
                            || (locationReferences[(offset + 8)].Type != typeof(System.Func<int, int, bool>)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext2_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.BrowsableAttribute(false)]
        private class DoWhileException_TypedDataContext4 : DoWhileException_TypedDataContext3 {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public DoWhileException_TypedDataContext4(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext4.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext4(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext4.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext4(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            protected System.Exception exception {
                get {
                    return ((System.Exception)(this.GetVariableValue((9 + this.locationsOffset))));
                }
                set {
                    this.SetVariableValue((9 + this.locationsOffset), value);
                }
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr13GetTree() {
                System.Linq.Expressions.Expression<System.Func<bool>> expression = ((System.Linq.Expressions.Expression<System.Func<bool>>)(() => this.Result));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public bool __Expr13Get() {
                return this.Result;
            }
            
            public bool ValueType___Expr13Get() {
                this.GetValueTypeValues();
                return this.__Expr13Get();
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public void __Expr13Set(bool value) {
                this.Result = value;
            }
            
            public void ValueType___Expr13Set(bool value) {
                this.GetValueTypeValues();
                this.__Expr13Set(value);
                this.SetValueTypeValues();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 10))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 10);
                }
                DoWhileException_TypedDataContext4.expectedLocationsCount = 10;
                if (((locationReferences[(offset + 9)].Name != "exception") 
                            || (locationReferences[(offset + 9)].Type != typeof(System.Exception)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext3.Validate(locationReferences, false, offset);
            }
        }
        
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Activities", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private class DoWhileException_TypedDataContext4_ForReadOnly : DoWhileException_TypedDataContext3_ForReadOnly {
            
            private int locationsOffset;
            
            private static int expectedLocationsCount;
            
            public DoWhileException_TypedDataContext4_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locations, System.Activities.ActivityContext activityContext, bool computelocationsOffset) : 
                    base(locations, activityContext, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext4_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext4_ForReadOnly(System.Collections.Generic.IList<System.Activities.Location> locations, bool computelocationsOffset) : 
                    base(locations, false) {
                if (computelocationsOffset) {
                    this.SetLocationsOffset((locations.Count - DoWhileException_TypedDataContext4_ForReadOnly.expectedLocationsCount));
                }
            }
            
            public DoWhileException_TypedDataContext4_ForReadOnly(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences) : 
                    base(locationReferences) {
            }
            
            protected System.Exception exception {
                get {
                    return ((System.Exception)(this.GetVariableValue((9 + this.locationsOffset))));
                }
            }
            
            internal static System.Activities.XamlIntegration.CompiledDataContext[] GetCompiledDataContextCacheHelper(object dataContextActivities, System.Activities.ActivityContext activityContext, System.Activities.Activity compiledRoot, bool forImplementation, int compiledDataContextCount) {
                return System.Activities.XamlIntegration.CompiledDataContext.GetCompiledDataContextCache(dataContextActivities, activityContext, compiledRoot, forImplementation, compiledDataContextCount);
            }
            
            public virtual void SetLocationsOffset(int locationsOffsetValue) {
                this.locationsOffset = locationsOffsetValue;
                base.SetLocationsOffset(this.locationsOffset);
            }
            
            internal System.Linq.Expressions.Expression __Expr12GetTree() {
                System.Linq.Expressions.Expression<System.Func<System.Exception>> expression = ((System.Linq.Expressions.Expression<System.Func<System.Exception>>)(() => this.exception));
                return this.RewriteExpressionTree(expression);
            }
            
            [System.Diagnostics.DebuggerHidden()]
            public System.Exception __Expr12Get() {
                return this.exception;
            }
            
            public System.Exception ValueType___Expr12Get() {
                this.GetValueTypeValues();
                return this.__Expr12Get();
            }
            
            public static bool Validate(System.Collections.Generic.IList<System.Activities.LocationReference> locationReferences, bool validateLocationCount, int offset) {
                if (((validateLocationCount == true) 
                            && (locationReferences.Count < 10))) {
                    return false;
                }
                if ((validateLocationCount == true)) {
                    offset = (locationReferences.Count - 10);
                }
                DoWhileException_TypedDataContext4_ForReadOnly.expectedLocationsCount = 10;
                if (((locationReferences[(offset + 9)].Name != "exception") 
                            || (locationReferences[(offset + 9)].Type != typeof(System.Exception)))) {
                    return false;
                }
                return DoWhileException_TypedDataContext3_ForReadOnly.Validate(locationReferences, false, offset);
            }
        }
    }
}

#pragma warning restore 1591
