-- The artwork_* tables that DiscardLayers and ArtworkContentService read and write.
create table artwork_services (service_id text primary key, service_name text, assembly_name text, config_xml text, exit_period int, service_flag int);
create table artwork_servicestatus (transaction_id text, file_id text, filetoken_id text, service_id text, service_status int,
  jsondata text, count int, iteration_count int, log_text text, error_no text, error_text text,
  added_date timestamp, startdate timestamp default localtimestamp, enddate timestamp);
create table artwork_transaction (transaction_id text, file_versionid text, filetoken_id text);
create table artwork_filedata (transaction_id text, file_id text, service_id text, jsondata text, contentid text, file_addeddate timestamp default localtimestamp);
create table artwork_filedatacontent (contentid text, contentlength bigint, extension text, file_name text, rowguid text, file_addeddate timestamp, content bytea);
create table artwork_discardlayers (layerid text, file_versionid text, layer_versionid text, pdf_name text, transaction_id text, filetoken_id text, event_xml text);
create table artwork_pngfile (pngid text, file_versionid text, transaction_id text, filetoken_id text, pngfile_versionid text, pngfile_name text, pngfile_page text);
create table artwork_comparestatus (queue_id text, file_versionid text, pngid text, pngfile_versionid text, status int, log_text text);
