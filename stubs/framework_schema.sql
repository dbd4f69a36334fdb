-- The document store's tables, for the framework stand-in (stubs/Framework.cs), and the two
-- SQL Server routines that the given SQL calls.
create function getdate() returns timestamp language sql as 'select localtimestamp';
create sequence portal_sequence;
create function portal_getsequenceno() returns bigint language sql as $$select nextval('portal_sequence')$$;

create table tenant_master (tenant_id text primary key, tenant_name text, tenant_isactivated int);
create table portal_user (user_kid text, tenant_id text, user_name text);
create table kb_folder (folderid text primary key, boxid text, parentid text, name text, vpath text, description text);
create table kb_file (fileid text primary key, folderid text, title text, addedby text, currentversionid text);
create table kb_version (versionid text primary key, fileid text, metadataxml text, contenttypeid text, contentguid text, checkin_comment text);
create table kb_content (rowguid text primary key, content bytea, contentlength bigint, contenttype text);
create table kb_hiddencontent (versionid text, contenttype text, content bytea);
create table kb_file_thumbnails (object_id text, contentguid text);
