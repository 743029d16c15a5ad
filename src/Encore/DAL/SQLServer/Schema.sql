-- Encore database schema, applied (CREATE TABLE IF NOT EXISTS) the first time a database file is opened.
-- Seeds: the roles and their permission contexts, the first company with its system administrator
-- (sysadmin / Encore#2026) and one product-support user (psupport / Support#2026).

CREATE TABLE IF NOT EXISTS SchemaVersion (
    Id INTEGER PRIMARY KEY CHECK (Id = 1),
    Version TEXT NOT NULL
);
INSERT OR REPLACE INTO SchemaVersion (Id, Version) VALUES (1, '1.0.0');

CREATE TABLE IF NOT EXISTS SystemSetting (
    Name TEXT PRIMARY KEY,
    Value TEXT NOT NULL
);
INSERT OR IGNORE INTO SystemSetting (Name, Value) VALUES
    ('MaxFailedLogins', '3'),
    ('PasswordExpirationDays', '90'),
    ('WindowsAuthentication', 'false');

CREATE TABLE IF NOT EXISTS Company (
    CompanyId INTEGER PRIMARY KEY,
    CompanyGuid TEXT NOT NULL UNIQUE,
    Name TEXT NOT NULL UNIQUE COLLATE NOCASE,
    Name2 TEXT NULL,
    CompanyType INTEGER NOT NULL,
    Country INTEGER NOT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1
);
INSERT OR IGNORE INTO Company (CompanyId, CompanyGuid, Name, CompanyType, Country) VALUES
    (1, '6f1c3e2a-5b7d-4c8e-9a10-2b3c4d5e6f70', 'Encore Sleep Care', 1, 840);

CREATE TABLE IF NOT EXISTS Office (
    OfficeId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL REFERENCES Company (CompanyId),
    OfficeGuid TEXT NOT NULL UNIQUE,
    Name TEXT NOT NULL,
    ExternalId TEXT NULL,
    OfficeType INTEGER NOT NULL,
    Address TEXT NULL,
    City TEXT NULL,
    State TEXT NULL,
    PostalCode TEXT NULL,
    Phone TEXT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsRegistered INTEGER NOT NULL DEFAULT 1,
    Logo BLOB NULL
);
INSERT OR IGNORE INTO Office (OfficeId, CompanyId, OfficeGuid, Name, OfficeType) VALUES
    (1, 1, '0a4d8b9e-3c21-4f6a-8e5d-7c9b1a2d3e40', 'Main Office', 1);

CREATE TABLE IF NOT EXISTS Users (
    UserId INTEGER PRIMARY KEY,
    UserName TEXT NOT NULL UNIQUE COLLATE NOCASE,
    PasswordHash BLOB NOT NULL,
    CompanyId INTEGER NOT NULL REFERENCES Company (CompanyId),
    OfficeId INTEGER NOT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsLocked INTEGER NOT NULL DEFAULT 0,
    FailedLogins INTEGER NOT NULL DEFAULT 0,
    PasswordChanged TEXT NOT NULL,
    WindowsAccount TEXT NULL COLLATE NOCASE
);
INSERT OR IGNORE INTO Users (UserId, UserName, PasswordHash, CompanyId, OfficeId, PasswordChanged) VALUES
    (1, 'sysadmin', X'311C1EBB77F91120B05F8683E4AC1A60006AD7702652E2C3FC4599BC1B70E5427738DF82B6A83661D4042B0A16448791', 1, 1, datetime('now')),
    (2, 'psupport', X'FF6763D887291E95B964FC74835C402346ADD784E69CF59D88B61ADAD90873C493AE59DDEAD6B4AE4EE40B9580A02B05', 1, 1, datetime('now'));

CREATE TABLE IF NOT EXISTS Role (
    RoleId INTEGER PRIMARY KEY,
    Name TEXT NOT NULL UNIQUE
);
INSERT OR IGNORE INTO Role (RoleId, Name) VALUES
    (1, 'SystemAdministrator'),
    (2, 'Clinician'),
    (3, 'ProductSupport'),
    (4, 'Physician');

CREATE TABLE IF NOT EXISTS UserRole (
    UserId INTEGER NOT NULL REFERENCES Users (UserId),
    RoleId INTEGER NOT NULL REFERENCES Role (RoleId),
    PRIMARY KEY (UserId, RoleId)
);
INSERT OR IGNORE INTO UserRole (UserId, RoleId) VALUES
    (1, 1),
    (2, 3);

CREATE TABLE IF NOT EXISTS RoleContext (
    RoleId INTEGER NOT NULL REFERENCES Role (RoleId),
    Context TEXT NOT NULL,
    PRIMARY KEY (RoleId, Context)
);
INSERT OR IGNORE INTO RoleContext (RoleId, Context) VALUES
    (1, 'AccessoryPrescription.Edit'),
    (1, 'AccessoryPrescription.View'),
    (1, 'DevicePrescription.Edit'),
    (1, 'DevicePrescription.View'),
    (1, 'EncoreEntity'),
    (1, 'EncoreLegacyDataImport'),
    (1, 'EntitySettings.CompanySettings.Edit'),
    (1, 'EntitySettings.OfficeSettings.Edit'),
    (1, 'EntitySettings.PatientSettings.Edit'),
    (1, 'EntitySettings.UserSettings.Edit'),
    (1, 'EntitySettings.View'),
    (1, 'HumidifierPrescription.Edit'),
    (1, 'HumidifierPrescription.View'),
    (1, 'InitializeMedia.View'),
    (1, 'MaskPrescription.Edit'),
    (1, 'MaskPrescription.View'),
    (1, 'MyDay.Attention'),
    (1, 'MyDay.Attention.Edit'),
    (1, 'MyDay.Reminders'),
    (1, 'Patient.TherapyData.ReassignTherapyDownload'),
    (1, 'PatientDetail.Contacts'),
    (1, 'PatientDetail.Contacts.Edit'),
    (1, 'PatientDetail.Edit'),
    (1, 'PatientDetail.History'),
    (1, 'PatientDetail.Notes'),
    (1, 'PatientDetail.Notes.Edit'),
    (1, 'PatientDetail.Questionnaires.Edit'),
    (1, 'PatientDetail.Reminders'),
    (1, 'PatientDetail.Reminders.Edit'),
    (1, 'PatientDetail.TherapyData'),
    (1, 'PatientDetail.TherapyData.IncludeExclude'),
    (1, 'PatientDetail.View'),
    (1, 'Resupply'),
    (1, 'Resupply.Configuration'),
    (1, 'Resupply.ContactManagement'),
    (1, 'Resupply.ContactStatus'),
    (1, 'Resupply.Dashboard'),
    (1, 'Resupply.Orders'),
    (1, 'Resupply.Reports'),
    (1, 'Resupply.Settings'),
    (1, 'SystemSettings.Backup'),
    (1, 'SystemSettings.Backup.Edit'),
    (1, 'SystemSettings.FacilityInfo'),
    (1, 'SystemSettings.FacilityInfo.Edit'),
    (1, 'SystemSettings.FacilityInfo.MoveUsers'),
    (1, 'SystemSettings.MaintainLists.AddDevice'),
    (1, 'SystemSettings.MaintainLists.AddInsuranceProvider'),
    (1, 'SystemSettings.MaintainLists.AddPhysician'),
    (1, 'SystemSettings.MaintainLists.AddSleepLab'),
    (1, 'SystemSettings.MaintainLists.Edit'),
    (1, 'SystemSettings.MaintainLists.GetInsuranceProvider'),
    (1, 'SystemSettings.MaintainLists.GetPhysician'),
    (1, 'SystemSettings.MaintainLists.GetSleepLab'),
    (1, 'SystemSettings.MaintainLists.UpdateInsuranceProvider'),
    (1, 'SystemSettings.MaintainLists.UpdatePhysician'),
    (1, 'SystemSettings.MaintainLists.UpdateSleepLab'),
    (1, 'SystemSettings.MaintainUsers'),
    (1, 'SystemSettings.MaintainViews'),
    (1, 'SystemSettings.MaintainViews.Edit'),
    (1, 'SystemSettings.PatientAssignment'),
    (1, 'SystemSettings.Preferences'),
    (1, 'SystemSettings.Preferences.Edit'),
    (1, 'ViewLists'),
    (2, 'AccessoryPrescription.Edit'),
    (2, 'AccessoryPrescription.View'),
    (2, 'DevicePrescription.Edit'),
    (2, 'DevicePrescription.View'),
    (2, 'HumidifierPrescription.Edit'),
    (2, 'HumidifierPrescription.View'),
    (2, 'InitializeMedia.View'),
    (2, 'MaskPrescription.Edit'),
    (2, 'MaskPrescription.View'),
    (2, 'MyDay.Attention'),
    (2, 'MyDay.Attention.Edit'),
    (2, 'MyDay.Reminders'),
    (2, 'Patient.TherapyData.ReassignTherapyDownload'),
    (2, 'PatientDetail.Contacts'),
    (2, 'PatientDetail.Contacts.Edit'),
    (2, 'PatientDetail.Edit'),
    (2, 'PatientDetail.History'),
    (2, 'PatientDetail.Notes'),
    (2, 'PatientDetail.Notes.Edit'),
    (2, 'PatientDetail.Questionnaires.Edit'),
    (2, 'PatientDetail.Reminders'),
    (2, 'PatientDetail.Reminders.Edit'),
    (2, 'PatientDetail.TherapyData'),
    (2, 'PatientDetail.TherapyData.IncludeExclude'),
    (2, 'PatientDetail.View'),
    (2, 'Resupply'),
    (2, 'Resupply.Configuration'),
    (2, 'Resupply.ContactManagement'),
    (2, 'Resupply.ContactStatus'),
    (2, 'Resupply.Dashboard'),
    (2, 'Resupply.Orders'),
    (2, 'Resupply.Reports'),
    (2, 'Resupply.Settings'),
    (2, 'ViewLists'),
    (3, 'ProductSupport.CompanyView'),
    (3, 'ProductSupport.CompanySearch'),
    (3, 'ProductSupport.CompanyUpdate'),
    (3, 'ProductSupport.CreateCompany'),
    (3, 'ProductSupport.ResetPassword'),
    (3, 'ProductSupport.ShipModem'),
    (3, 'ProductSupport.DecommissionModem'),
    (3, 'ProductSupport.ModemManagement'),
    (3, 'ProductSupport.UserManagement'),
    (3, 'ProductSupport.OfficeManagement'),
    (3, 'ProductSupport.AuditLog');

CREATE TABLE IF NOT EXISTS AuditLog (
    AuditId INTEGER PRIMARY KEY,
    UserAction INTEGER NOT NULL,
    CompanyId INTEGER NOT NULL,
    OfficeId INTEGER NOT NULL,
    UserId INTEGER NOT NULL,
    PatientId INTEGER NOT NULL,
    UserName TEXT NULL,
    Details TEXT NULL,
    AuditTime TEXT NOT NULL
);

-- Settings per level: 0 application (entity 0), 1 company, 2 office, 3 user, 4 patient.
CREATE TABLE IF NOT EXISTS EntitySetting (
    Level INTEGER NOT NULL,
    EntityId INTEGER NOT NULL,
    SettingId INTEGER NOT NULL,
    Value TEXT NOT NULL,
    PRIMARY KEY (Level, EntityId, SettingId)
);
-- The application defaults, one per definition in EntitySettingDefinitions.
INSERT OR IGNORE INTO EntitySetting (Level, EntityId, SettingId, Value) VALUES
    (0, 0, 1, 'False'),
    (0, 0, 2, 'False'),
    (0, 0, 3, 'False'),
    (0, 0, 4, '4'),
    (0, 0, 5, '30'),
    (0, 0, 6, 'False'),
    (0, 0, 7, 'False'),
    (0, 0, 8, '12'),
    (0, 0, 9, '0'),
    (0, 0, 10, '0'),
    (0, 0, 11, '0'),
    (0, 0, 12, 'False');

CREATE TABLE IF NOT EXISTS CompanyBackupSettings (
    CompanyId INTEGER PRIMARY KEY,
    BackupEnabled INTEGER NOT NULL,
    BackupPath TEXT NULL,
    IntervalDays INTEGER NOT NULL,
    BackupHour INTEGER NOT NULL,
    CopiesToKeep INTEGER NOT NULL
);
-- company 0 holds the installation's defaults
INSERT OR IGNORE INTO CompanyBackupSettings (CompanyId, BackupEnabled, BackupPath, IntervalDays, BackupHour, CopiesToKeep) VALUES
    (0, 0, NULL, 1, 2, 7);

-- Grids whose views can be named and saved (NLMSupportedGrids), and the columns each can show.
CREATE TABLE IF NOT EXISTS GridSettings (
    GridSettingsID INTEGER PRIMARY KEY,
    GridName TEXT NOT NULL UNIQUE,
    Columns TEXT NOT NULL
);
INSERT OR IGNORE INTO GridSettings (GridSettingsID, GridName, Columns) VALUES
    (1, 'PatientSearch', 'LastName,FirstName,DateOfBirth,OfficeName,Compliant,LastUploadDate'),
    (2, 'UserSearch', 'UserName,LastName,FirstName,OfficeName,Role'),
    (3, 'OfficeSearch', 'Name,ExternalId,City,State,PostalCode');

-- Views: company 0 holds each grid's own default view; user views carry their user.
CREATE TABLE IF NOT EXISTS GridView (
    GridViewID INTEGER PRIMARY KEY,
    GridSettingsID INTEGER NOT NULL REFERENCES GridSettings (GridSettingsID),
    CompanyId INTEGER NOT NULL,
    UserId INTEGER NOT NULL DEFAULT 0,
    GridViewName TEXT NOT NULL,
    GridViewType INTEGER NOT NULL,
    GridViewOwner INTEGER NOT NULL,
    Columns TEXT NOT NULL,
    SortColumn TEXT NULL,
    SortDescending INTEGER NOT NULL DEFAULT 0
);
INSERT OR IGNORE INTO GridView (GridViewID, GridSettingsID, CompanyId, GridViewName, GridViewType, GridViewOwner, Columns, SortColumn) VALUES
    (1, 1, 0, 'All patients', 1, -1, 'LastName,FirstName,DateOfBirth,OfficeName,Compliant,LastUploadDate', 'LastName'),
    (2, 2, 0, 'All users', 1, -1, 'UserName,LastName,FirstName,OfficeName,Role', 'UserName'),
    (3, 3, 0, 'All offices', 1, -1, 'Name,ExternalId,City,State,PostalCode', 'Name');

CREATE TABLE IF NOT EXISTS CompanyGridDefault (
    CompanyId INTEGER NOT NULL,
    GridSettingsID INTEGER NOT NULL,
    GridViewID INTEGER NOT NULL,
    PRIMARY KEY (CompanyId, GridSettingsID)
);

-- Sample rows that preview the patient grid.
CREATE TABLE IF NOT EXISTS SampleNLMPatient (
    PatientID INTEGER PRIMARY KEY,
    FirstName TEXT NOT NULL,
    LastName TEXT NOT NULL,
    DateOfBirth TEXT NOT NULL,
    OfficeName TEXT NOT NULL,
    Compliant INTEGER NOT NULL,
    LastUploadDate TEXT NULL
);
INSERT OR IGNORE INTO SampleNLMPatient (PatientID, FirstName, LastName, DateOfBirth, OfficeName, Compliant, LastUploadDate) VALUES
    (1, 'Jane', 'Sample', '1961-04-12', 'Main Office', 1, '2026-11-30'),
    (2, 'John', 'Example', '1958-09-03', 'Main Office', 0, '2026-11-12'),
    (3, 'Maria', 'Preview', '1972-01-27', 'North Office', 1, NULL);

-- Fields a company defines for its records, and their values per person.
CREATE TABLE IF NOT EXISTS UserFieldDefinition (
    KeyGuid TEXT PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    Entity INTEGER NOT NULL,
    Name TEXT NOT NULL,
    DefaultValue TEXT NULL,
    UNIQUE (CompanyId, Name)
);
CREATE TABLE IF NOT EXISTS UserFieldValue (
    KeyGuid TEXT NOT NULL,
    PersonId INTEGER NOT NULL,
    Entity INTEGER NOT NULL,
    Value TEXT NULL,
    ModifiedBy TEXT NULL,
    Modified TEXT NOT NULL,
    PRIMARY KEY (KeyGuid, PersonId)
);

-- Encore's own fields per kind of record (company 0) and the companies' default values for them.
CREATE TABLE IF NOT EXISTS SystemFieldDefinition (
    CompanyId INTEGER NOT NULL,
    Entity INTEGER NOT NULL,
    FieldName TEXT NOT NULL,
    DefaultValue TEXT NULL,
    PRIMARY KEY (CompanyId, Entity, FieldName)
);
INSERT OR IGNORE INTO SystemFieldDefinition (CompanyId, Entity, FieldName, DefaultValue) VALUES
    (0, 1, 'Gender', 'Unknown'),
    (0, 1, 'Language', 'English'),
    (0, 2, 'Title', '');

-- The simple lists of a company (ListTypes: 1 accessories, 2 contact reasons, 3 contact types, 4 devices,
-- 5 humidifiers, 7 masks). Company 0 holds the starting items a new company gets; the first company has them.
CREATE TABLE IF NOT EXISTS ListItem (
    ListItemId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    ListType INTEGER NOT NULL,
    Name TEXT NOT NULL,
    ExternalId TEXT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    Model TEXT NULL -- devices: the model of the device definitions (equipmentdefinition_en.xml)
);
INSERT OR IGNORE INTO ListItem (ListItemId, CompanyId, ListType, Name) VALUES
    (1, 0, 1, 'Tubing'),
    (2, 0, 1, 'Filters'),
    (3, 0, 2, 'Compliance follow-up'),
    (4, 0, 2, 'Equipment problem'),
    (5, 0, 2, 'Resupply'),
    (6, 0, 3, 'Phone'),
    (7, 0, 3, 'Email'),
    (8, 0, 3, 'Office visit'),
    (9, 0, 4, 'REMstar Pro'),
    (10, 0, 4, 'REMstar Auto'),
    (11, 0, 4, 'BiPAP Auto'),
    (12, 0, 5, 'Heated humidifier'),
    (13, 0, 7, 'Nasal mask'),
    (14, 0, 7, 'Full face mask'),
    (15, 0, 7, 'Nasal pillows');
INSERT INTO ListItem (CompanyId, ListType, Name)
    SELECT 1, ListType, Name FROM ListItem
    WHERE CompanyId = 0 AND NOT EXISTS (SELECT 1 FROM ListItem WHERE CompanyId = 1)
    ORDER BY ListItemId;

CREATE TABLE IF NOT EXISTS InsuranceProvider (
    ProviderId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    Name TEXT NOT NULL,
    Address TEXT NULL,
    City TEXT NULL,
    State TEXT NULL,
    PostalCode TEXT NULL,
    Phone TEXT NULL,
    ExternalId TEXT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- People Encore knows; physicians are people of a company's physician list.
CREATE TABLE IF NOT EXISTS Person (
    PersonId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    FirstName TEXT NULL,
    MiddleName TEXT NULL,
    LastName TEXT NULL
);
CREATE TABLE IF NOT EXISTS Physician (
    PersonId INTEGER PRIMARY KEY REFERENCES Person (PersonId),
    CompanyId INTEGER NOT NULL,
    Title TEXT NULL,
    GroupPractice TEXT NULL,
    ExternalId TEXT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    Street1 TEXT NULL,
    Street2 TEXT NULL,
    City TEXT NULL,
    State TEXT NULL,
    PostalCode TEXT NULL,
    Country TEXT NULL,
    Phone TEXT NULL,
    Fax TEXT NULL,
    Email TEXT NULL
);

CREATE TABLE IF NOT EXISTS SleepLab (
    SleepLabId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    Name TEXT NOT NULL,
    Street1 TEXT NULL,
    Street2 TEXT NULL,
    City TEXT NULL,
    State TEXT NULL,
    PostalCode TEXT NULL,
    Country TEXT NULL,
    ExternalId TEXT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- The persons of the seeded users: a user's id is its person's id.
INSERT OR IGNORE INTO Person (PersonId, CompanyId, FirstName, LastName) VALUES
    (1, 1, 'System', 'Administrator'),
    (2, 1, 'Product', 'Support');

-- Which roles a creator's role may hand out, and which roles users of each office type may hold.
CREATE TABLE IF NOT EXISTS RoleAssignment (
    CreatorRoleId INTEGER NOT NULL,
    RoleId INTEGER NOT NULL,
    PRIMARY KEY (CreatorRoleId, RoleId)
);
INSERT OR IGNORE INTO RoleAssignment (CreatorRoleId, RoleId) VALUES
    (1, 1), (1, 2), (1, 4),
    (3, 1), (3, 3);
CREATE TABLE IF NOT EXISTS RoleOfficeType (
    RoleId INTEGER NOT NULL,
    OfficeType INTEGER NOT NULL,
    PRIMARY KEY (RoleId, OfficeType)
);
INSERT OR IGNORE INTO RoleOfficeType (RoleId, OfficeType) VALUES
    (1, 0), (1, 1), (1, 2), (1, 3),
    (2, 1), (2, 2),
    (3, 3),
    (4, 2);

CREATE TABLE IF NOT EXISTS UserPreference (
    UserId INTEGER NOT NULL,
    PreferenceKey INTEGER NOT NULL,
    Value TEXT NULL,
    ValueType TEXT NOT NULL,
    PRIMARY KEY (UserId, PreferenceKey)
);

-- The physicians a user may see, and the invitations to physicians to become users.
CREATE TABLE IF NOT EXISTS UserPhysician (
    UserId INTEGER NOT NULL,
    PhysicianId INTEGER NOT NULL,
    PRIMARY KEY (UserId, PhysicianId)
);
CREATE TABLE IF NOT EXISTS PhysicianInvitation (
    InvitationGuid TEXT PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    PhysicianId INTEGER NOT NULL,
    Email TEXT NULL,
    InvitedBy TEXT NULL,
    Confirmed INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS PatientGroup (
    PatientGroupId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    Name TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS UserPatientGroup (
    UserId INTEGER NOT NULL,
    PatientGroupId INTEGER NOT NULL,
    PRIMARY KEY (UserId, PatientGroupId)
);

-- Patients: a patient's id is its person's id; the clinician is a user; physicians are persons of the physician list.
CREATE TABLE IF NOT EXISTS Patient (
    PatientId INTEGER PRIMARY KEY REFERENCES Person (PersonId),
    PatientGuid TEXT NOT NULL UNIQUE,
    CompanyId INTEGER NOT NULL,
    OfficeId INTEGER NOT NULL,
    ClinicianId INTEGER NULL,
    PatientGroupId INTEGER NULL,
    IsActive INTEGER NOT NULL DEFAULT 1,
    FacilityPatientID TEXT NULL,
    BirthDate TEXT NULL,
    Gender TEXT NULL,
    MaritalStatus TEXT NULL,
    ContactPreference TEXT NULL,
    Street1 TEXT NULL,
    Street2 TEXT NULL,
    City TEXT NULL,
    State TEXT NULL,
    PostalCode TEXT NULL,
    Country TEXT NULL,
    HomePhone TEXT NULL,
    AlternatePhone TEXT NULL,
    Email TEXT NULL,
    TimeZoneOffset REAL NOT NULL DEFAULT 0,
    SleepDoctorId INTEGER NULL,
    PcpId INTEGER NULL,
    ReferringPhysicianId INTEGER NULL,
    SleepLabId INTEGER NULL,
    Photo BLOB NULL,
    ForceBiLevelTrial INTEGER NOT NULL DEFAULT 0,
    ForceBiLevelTrialStart TEXT NULL,
    AutoBiLevelTrial INTEGER NULL,
    AutoIQTrialStart TEXT NULL,
    CMSNotificationRequired INTEGER NOT NULL DEFAULT 0,
    Best30Start TEXT NULL,
    Best30End TEXT NULL,
    Best30Percent REAL NULL,
    Created TEXT NOT NULL
);

-- Notifications about patients; priority ones ask for attention until acknowledged.
CREATE TABLE IF NOT EXISTS PatientNotification (
    NotificationId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    Category INTEGER NOT NULL,
    Event INTEGER NOT NULL DEFAULT 0,
    Message TEXT NOT NULL,
    Data TEXT NULL,
    IsPriority INTEGER NOT NULL DEFAULT 0,
    Acknowledged INTEGER NOT NULL DEFAULT 0,
    Deleted INTEGER NOT NULL DEFAULT 0,
    Created TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS PhysicianNotification (
    NotificationId INTEGER PRIMARY KEY,
    PhysicianId INTEGER NOT NULL,
    PatientId INTEGER NOT NULL,
    Message TEXT NOT NULL,
    Created TEXT NOT NULL
);
-- Company notifications: NotificationType 2 modem, 3 EDI.
CREATE TABLE IF NOT EXISTS CompanyNotification (
    NotificationId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    NotificationType INTEGER NOT NULL,
    Event INTEGER NOT NULL,
    SerialNumber TEXT NULL,
    PatientName TEXT NULL,
    Message TEXT NOT NULL,
    Created TEXT NOT NULL
);

-- Reminders about patients, assigned to users (UserId) and/or roles (RoleId).
CREATE TABLE IF NOT EXISTS Reminder (
    ReminderId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    Text TEXT NOT NULL,
    DueDate TEXT NOT NULL,
    CreatedBy TEXT NULL,
    Completed INTEGER NOT NULL DEFAULT 0,
    Deleted INTEGER NOT NULL DEFAULT 0,
    Created TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS ReminderAssignment (
    ReminderId INTEGER NOT NULL,
    UserId INTEGER NULL,
    RoleId INTEGER NULL
);

CREATE TABLE IF NOT EXISTS QuestionnaireTemplate (
    QuestionnaireTemplateID INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    Name TEXT NOT NULL,
    Active INTEGER NOT NULL DEFAULT 1
);
CREATE TABLE IF NOT EXISTS QuestionnaireQuestion (
    QuestionId INTEGER PRIMARY KEY,
    QuestionnaireTemplateID INTEGER NOT NULL,
    Text TEXT NOT NULL,
    QuestionOrder INTEGER NOT NULL
);
-- The seeded devices of the device lists and their models in the device definitions.
UPDATE ListItem SET Model = CASE Name WHEN 'REMstar Pro' THEN 'REMstarPro' WHEN 'REMstar Auto' THEN 'REMstarAuto' ELSE 'BiPAPAuto' END
    WHERE CompanyId IN (0, 1) AND ListType = 4 AND Model IS NULL AND Name IN ('REMstar Pro', 'REMstar Auto', 'BiPAP Auto');

CREATE TABLE IF NOT EXISTS PatientNote (
    NoteId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    Text TEXT NOT NULL,
    CreatedBy TEXT NULL,
    Created TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS PatientContact (
    ContactId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    ContactTypeId INTEGER NOT NULL,
    ContactReasonId INTEGER NOT NULL,
    ContactDate TEXT NOT NULL,
    Comments TEXT NULL,
    ContactedBy TEXT NULL
);
-- Scored questionnaires: QuestionnaireType FOSQ, ShortFOSQ or ESS; Answers comma-separated in question order.
CREATE TABLE IF NOT EXISTS Questionnaire (
    QuestionnaireId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    QuestionnaireType TEXT NOT NULL,
    DateTaken TEXT NOT NULL,
    Answers TEXT NOT NULL,
    Score REAL NOT NULL
);

-- Interactions of patients' devices with Encore (therapy data read, prescriptions sent).
CREATE TABLE IF NOT EXISTS Interaction (
    InteractionId INTEGER PRIMARY KEY,
    InteractionGuid TEXT NOT NULL UNIQUE,
    PatientId INTEGER NOT NULL,
    InteractionType TEXT NOT NULL,
    InteractionTime TEXT NOT NULL,
    UserName TEXT NULL,
    TransportType INTEGER NULL,
    SerialNumber TEXT NULL,
    ModelNumber TEXT NULL,
    FirmwareVersion TEXT NULL,
    ModemEncoreID TEXT NULL,
    CreatedByPersonId INTEGER NULL
);

CREATE TABLE IF NOT EXISTS HL7Settings (
    CompanyId INTEGER PRIMARY KEY,
    HL7Enabled INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS HL7PendingInteraction (
    InteractionId INTEGER PRIMARY KEY
);

-- Prescriptions: Settings is JSON (per mode, setting name to value) with its SHA-256 Checksum; one current prescription per patient.
CREATE TABLE IF NOT EXISTS DevicePrescription (
    PrescriptionId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    InteractionId INTEGER NULL,
    DeviceModel TEXT NULL,
    SerialNumber TEXT NULL,
    PrescriptionType INTEGER NOT NULL DEFAULT 0,
    Settings TEXT NOT NULL,
    Checksum TEXT NOT NULL,
    IsCurrent INTEGER NOT NULL DEFAULT 1,
    Created TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS MaskPrescription (
    PrescriptionId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    MaskId INTEGER NOT NULL,
    MaskSize TEXT NULL,
    IsCurrent INTEGER NOT NULL DEFAULT 1,
    Created TEXT NOT NULL
);

-- Therapy data: the sessions and waveforms (samples comma-separated) of each download, its raw bytes,
-- downloads that could not be read (Kind SmartCard or UDF) with their errors, and device properties.
CREATE TABLE IF NOT EXISTS TherapySession (
    SessionId INTEGER PRIMARY KEY,
    InteractionId INTEGER NOT NULL,
    PatientId INTEGER NOT NULL,
    Start TEXT NOT NULL,
    UsageMinutes INTEGER NOT NULL,
    BlowerMinutes INTEGER NOT NULL,
    AveragePressure REAL NOT NULL,
    Pressure90 REAL NOT NULL,
    AverageLeak REAL NOT NULL,
    ApneaCount INTEGER NOT NULL,
    HypopneaCount INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS Waveform (
    WaveformId INTEGER PRIMARY KEY,
    InteractionId INTEGER NOT NULL,
    Name TEXT NOT NULL,
    Start TEXT NOT NULL,
    IntervalSeconds REAL NOT NULL,
    Samples TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS RawTherapyData (
    InteractionId INTEGER PRIMARY KEY,
    DataType TEXT NOT NULL,
    Data BLOB NOT NULL
);
CREATE TABLE IF NOT EXISTS InvalidDownload (
    InvalidDownloadId INTEGER PRIMARY KEY,
    Kind TEXT NOT NULL,
    CompanyId INTEGER NULL,
    PatientId INTEGER NOT NULL,
    SerialNumber TEXT NULL,
    ModelNumber TEXT NULL,
    Data BLOB NULL,
    Created TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS InvalidDownloadError (
    InvalidDownloadId INTEGER NOT NULL,
    IsFatal INTEGER NOT NULL,
    Message TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS DeviceProperty (
    PatientId INTEGER NOT NULL,
    SerialNumber TEXT NOT NULL,
    ModelNumber TEXT NULL,
    FirmwareVersion TEXT NULL,
    Name TEXT NOT NULL,
    Value TEXT NULL,
    Updated TEXT NOT NULL,
    PRIMARY KEY (PatientId, SerialNumber, Name)
);
CREATE TABLE IF NOT EXISTS PerformanceCheckCode (
    InteractionId INTEGER NOT NULL,
    CodeNumber INTEGER NOT NULL,
    Value INTEGER NOT NULL,
    RawCode TEXT NOT NULL
);
-- Patients whose summarized therapy data is to be rebuilt.
CREATE TABLE IF NOT EXISTS RecalculationQueue (
    QueueItemId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    Priority INTEGER NOT NULL,
    Created TEXT NOT NULL,
    RecalculationType INTEGER NOT NULL DEFAULT 0,
    StartTime TEXT NULL,
    EndTime TEXT NULL,
    Attempt INTEGER NOT NULL DEFAULT 1,
    LockedAt TEXT NULL
);
-- The patients' therapy days, rebuilt from their sessions when the queue is processed.
CREATE TABLE IF NOT EXISTS SummarizedTherapyDay (
    PatientId INTEGER NOT NULL,
    Date TEXT NOT NULL,
    UsageHours REAL NOT NULL,
    BlowerHours REAL NOT NULL,
    AveragePressure REAL NOT NULL,
    Pressure90 REAL NOT NULL,
    AverageLeak REAL NOT NULL,
    AHI REAL NOT NULL,
    SessionCount INTEGER NOT NULL,
    HasWaveform INTEGER NOT NULL,
    HasOximetry INTEGER NOT NULL,
    SerialNumber TEXT NULL,
    Calculated TEXT NOT NULL,
    PRIMARY KEY (PatientId, Date)
);
CREATE TABLE IF NOT EXISTS PhoneInCompliance (
    InteractionId INTEGER PRIMARY KEY,
    TherapyStartDate TEXT NOT NULL,
    DaysInPeriod INTEGER NOT NULL,
    DaysUsed INTEGER NOT NULL,
    DaysOver4Hours INTEGER NOT NULL,
    Checksum INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS ComplianceVIC (
    InteractionId INTEGER PRIMARY KEY,
    StartDateFromDevice TEXT NOT NULL,
    DailyUsageMinutes TEXT NOT NULL,
    Checkcode INTEGER NOT NULL
);
-- Humidifier (ListType 5) and accessory (ListType 1) prescriptions: one current humidifier per patient, one current prescription per accessory.
CREATE TABLE IF NOT EXISTS EquipmentPrescription (
    PrescriptionId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    ListType INTEGER NOT NULL,
    ItemId INTEGER NOT NULL,
    Quantity INTEGER NOT NULL DEFAULT 1,
    IsCurrent INTEGER NOT NULL DEFAULT 1,
    Created TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS HL7Order (
    OrderId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    PlacerOrderNumber TEXT NULL,
    OrderText TEXT NULL,
    OrderDate TEXT NOT NULL,
    IsActive INTEGER NOT NULL DEFAULT 1
);
-- Patients linked to SleepMapper, the patients' therapy app.
CREATE TABLE IF NOT EXISTS SleepMapperLink (
    PatientId INTEGER PRIMARY KEY,
    Linked TEXT NOT NULL
);
-- EDI. GUIDs of entities whose tables have none, by EntityType (Encore.EDI.DataContainers): 3 sleep lab, 6 user,
-- 7 physician, 8 equipment item, 9 insurance provider.
CREATE TABLE IF NOT EXISTS EntityGuid (
    EntityType INTEGER NOT NULL,
    EntityId INTEGER NOT NULL,
    Guid TEXT NOT NULL UNIQUE,
    PRIMARY KEY (EntityType, EntityId)
);
-- A patient's clinical assistant (EntityType 5) and insurance provider (9).
CREATE TABLE IF NOT EXISTS PatientLink (
    PatientId INTEGER NOT NULL,
    EntityType INTEGER NOT NULL,
    EntityId INTEGER NOT NULL,
    PRIMARY KEY (PatientId, EntityType)
);
-- When each patient last changed (UTC), for the EDI export delta.
CREATE TABLE IF NOT EXISTS PatientModification (
    PatientId INTEGER PRIMARY KEY,
    Modified TEXT NOT NULL
);
CREATE TRIGGER IF NOT EXISTS PatientModified AFTER UPDATE ON Patient
BEGIN
    INSERT OR REPLACE INTO PatientModification (PatientId, Modified) VALUES (NEW.PatientId, strftime('%Y-%m-%d %H:%M:%f', 'now'));
END;
-- Devices a company sells under its own label, and the model of the device definitions each is.
CREATE TABLE IF NOT EXISTS PrivateLabelDevice (
    CompanyId INTEGER NOT NULL,
    Name TEXT NOT NULL COLLATE NOCASE,
    Model TEXT NOT NULL,
    PRIMARY KEY (CompanyId, Name)
);
CREATE TABLE IF NOT EXISTS DeviceStatus (
    PatientId INTEGER NOT NULL,
    SerialNumber TEXT NOT NULL,
    Status TEXT NOT NULL,
    StatusDate TEXT NOT NULL,
    PRIMARY KEY (PatientId, SerialNumber)
);
-- Serialized, compressed patients of EDI job sets queued for creation (Status 0: queued); the legacy import runs them.
CREATE TABLE IF NOT EXISTS EDIPatientJob (
    JobId INTEGER PRIMARY KEY,
    JobSetId INTEGER NOT NULL,
    CompanyId INTEGER NOT NULL,
    UserName TEXT NULL,
    Data BLOB NOT NULL,
    Compression INTEGER NOT NULL,
    Status INTEGER NOT NULL DEFAULT 0,
    Created TEXT NOT NULL,
    StatusTime TEXT NULL
);
-- Clinical assistants: users who help the clinicians with their patients.
INSERT OR IGNORE INTO Role (RoleId, Name) VALUES (5, 'ClinicalAssistant');
INSERT OR IGNORE INTO RoleContext (RoleId, Context) VALUES
    (5, 'MyDay.Reminders'),
    (5, 'PatientDetail.Contacts'),
    (5, 'PatientDetail.Contacts.Edit'),
    (5, 'PatientDetail.Notes'),
    (5, 'PatientDetail.Notes.Edit'),
    (5, 'PatientDetail.Reminders'),
    (5, 'PatientDetail.Reminders.Edit'),
    (5, 'PatientDetail.View'),
    (5, 'ViewLists');
INSERT OR IGNORE INTO RoleAssignment (CreatorRoleId, RoleId) VALUES (1, 5);
INSERT OR IGNORE INTO RoleOfficeType (RoleId, OfficeType) VALUES (5, 1), (5, 2);
-- Supply replacement (resupply): the SR settings of companies, offices and insurance providers (with the providers'
-- guids), patients' eligibility, contacts with patients (outreach, with the Medicare survey answers), orders, the mask
-- prescriptions queued with orders, and the guids of the patient notifications resupply lists.
CREATE TABLE IF NOT EXISTS SRCompany (
    CompanyId INTEGER PRIMARY KEY,
    ClientID TEXT NULL,
    Environment TEXT NULL,
    SystemSREnabled INTEGER NOT NULL DEFAULT 0,
    OutreachAccountId INTEGER NULL
);
CREATE TABLE IF NOT EXISTS SROffice (
    OfficeId INTEGER PRIMARY KEY,
    ContactPhone TEXT NULL
);
CREATE TABLE IF NOT EXISTS SRInsuranceProvider (
    ProviderId INTEGER PRIMARY KEY,
    ProviderGuid TEXT NOT NULL UNIQUE,
    ReplacementMonths INTEGER NULL
);
CREATE TABLE IF NOT EXISTS SRPatient (
    PatientId INTEGER PRIMARY KEY,
    IsEligible INTEGER NOT NULL,
    EligibleUntil TEXT NULL,
    Reason TEXT NULL
);
-- Status: SROutreachStatus (0 Pending, 1 OrderPlaced, 2 Deferred, 3 Declined, 4 MovedOut).
CREATE TABLE IF NOT EXISTS SROutreach (
    OutreachId INTEGER PRIMARY KEY,
    OutreachGuid TEXT NOT NULL UNIQUE,
    PatientId INTEGER NOT NULL,
    Status INTEGER NOT NULL,
    OutreachDate TEXT NOT NULL,
    Notes TEXT NULL,
    UpdatedBy TEXT NULL,
    StillUsingTherapy INTEGER NULL,
    SuppliesNearlyExhausted INTEGER NULL
);
-- Status: SROrderStatus (0 New, 1 Pending, 2 Shipped, 3 Cancelled).
CREATE TABLE IF NOT EXISTS SROrder (
    OrderId INTEGER PRIMARY KEY,
    PatientId INTEGER NOT NULL,
    Status INTEGER NOT NULL,
    OrderDate TEXT NOT NULL,
    Items TEXT NULL
);
CREATE TABLE IF NOT EXISTS SRQueue (
    QueueId INTEGER PRIMARY KEY,
    OrderId INTEGER NOT NULL,
    PatientId INTEGER NOT NULL,
    EquipmentId INTEGER NOT NULL,
    EquipmentGuid TEXT NOT NULL,
    EquipmentDesc TEXT NULL,
    PrescriptionDate TEXT NULL,
    UserName TEXT NULL
);
CREATE TABLE IF NOT EXISTS SRNotification (
    NotificationId INTEGER PRIMARY KEY,
    NotificationGuid TEXT NOT NULL UNIQUE
);
-- Days a user left out of a patient's therapy reports.
CREATE TABLE IF NOT EXISTS ExcludedDay (
    PatientId INTEGER NOT NULL,
    Day TEXT NOT NULL,
    PRIMARY KEY (PatientId, Day)
);
-- Legacy data import: job sets; their jobs are EDIPatientJob rows.
CREATE TABLE IF NOT EXISTS EDIJobSet (
    JobSetId INTEGER PRIMARY KEY,
    CompanyId INTEGER NOT NULL,
    MachineId TEXT NOT NULL,
    IsMapping INTEGER NOT NULL,
    DataSourceType INTEGER NOT NULL,
    Status INTEGER NOT NULL DEFAULT 0,
    EntityJobCount INTEGER NOT NULL DEFAULT 0,
    UserName TEXT NULL
);
-- Old ids against new ones; JobId: the job that mapped a patient.
CREATE TABLE IF NOT EXISTS EDIEntityMapping (
    CompanyId INTEGER NOT NULL,
    EntityType INTEGER NOT NULL,
    LegacyId INTEGER NOT NULL,
    EncoreId INTEGER NOT NULL,
    JobSetId INTEGER NULL,
    JobId INTEGER NULL,
    UserName TEXT NULL,
    PRIMARY KEY (CompanyId, EntityType, LegacyId)
);

-- Product support: a company's ship-to and sold-to IDs and feature set (0: none; 1 Standard, 2 LPPR), the features
-- each set brings and each company has, the installation's countries and the modems shipped to companies.
CREATE TABLE IF NOT EXISTS CompanyAccount (
    CompanyId INTEGER PRIMARY KEY REFERENCES Company (CompanyId),
    ShipToCompanyID TEXT NULL,
    SoldToCompanyID TEXT NULL,
    FeatureSetId INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS FeatureSetFeature (
    FeatureSetId INTEGER NOT NULL,
    Feature TEXT NOT NULL,
    PRIMARY KEY (FeatureSetId, Feature)
);
INSERT OR IGNORE INTO FeatureSetFeature (FeatureSetId, Feature) VALUES
    (1, 'CMSCompliance'), (1, 'ModemConfiguration'), (1, 'VIC90'), (2, 'LPPR'), (2, 'ModemConfiguration');
CREATE TABLE IF NOT EXISTS CompanyFeature (
    CompanyId INTEGER NOT NULL,
    Feature TEXT NOT NULL,
    PRIMARY KEY (CompanyId, Feature)
);
CREATE TABLE IF NOT EXISTS InstanceCountry (
    CountryId INTEGER PRIMARY KEY,
    Name TEXT NOT NULL
);
INSERT OR IGNORE INTO InstanceCountry (CountryId, Name) VALUES
    (124, 'Canada'), (250, 'France'), (826, 'United Kingdom'), (840, 'United States');
CREATE TABLE IF NOT EXISTS Modem (
    SerialNumber TEXT PRIMARY KEY,
    CompanyId INTEGER NOT NULL
);
-- Supply replacement as product support sets it up (SRCompany above): outreach engine accounts, offered list items.
CREATE TABLE IF NOT EXISTS SROutreachEngineAccount (
    AccountId INTEGER PRIMARY KEY,
    Name TEXT NOT NULL
);
INSERT OR IGNORE INTO SROutreachEngineAccount (AccountId, Name) VALUES (1, 'Outreach Engine');
CREATE TABLE IF NOT EXISTS SREquipment (
    CompanyId INTEGER NOT NULL,
    ListItemId INTEGER NOT NULL,
    PRIMARY KEY (CompanyId, ListItemId)
);
-- Product support sets up the company settings a feature set needs.
INSERT OR IGNORE INTO RoleContext (RoleId, Context) VALUES (3, 'EntitySettings.View'), (3, 'EntitySettings.CompanySettings.Edit');
-- Compressed therapy files of jobs queued for import.
CREATE TABLE IF NOT EXISTS EDIComplianceImportJob (
    JobId INTEGER NOT NULL,
    DataSourceType INTEGER NOT NULL,
    Data BLOB NOT NULL,
    Compression INTEGER NOT NULL
);
-- Upload slots of importing clients (UTC).
CREATE TABLE IF NOT EXISTS UploadReservation (
    CompanyId INTEGER NOT NULL,
    ClientId TEXT NOT NULL,
    MachineId TEXT NULL,
    SlotStart TEXT NOT NULL,
    SlotEnd TEXT NOT NULL,
    UsedBytes INTEGER NOT NULL DEFAULT 0
);
INSERT OR IGNORE INTO SystemSetting (Name, Value) VALUES ('UploadSlotSeconds', '300'), ('UploadSlotCapacityBytes', '52428800');
